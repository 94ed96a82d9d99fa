/*
 * Tracks quest and secret-encounter progress so that protobuf-net can save it. Each Quest or
 * SecretEncounter is identified by Name and carries a state enum plus counters or flags.
 * SecretEncounter also stores the index and state of its current sub-encounter. The classes only
 * store values, and transitions between states are not enforced here.
 */
using System;
using ProtoBuf;

/// <summary>
/// Stored by integer value, with None as 0, which is the default for a new Quest. Members must not
/// be reordered.
/// </summary>
public enum QuestState
{
    None,
    Started,
    Completed,
    Delivered,
    Failed,
    Restart,
    Option,
    MidQuest
};

/// <summary>
/// None is 0, which is the state of a fresh SecretEncounter. The order must stay stable for saved
/// data.
/// </summary>
public enum SecretEncounterState
{
    None,
    Started,
    OnGoing,
    Completed,
    Delivered,
    Failed,
    questHelpPartyAnimation
};

/// <summary>
/// Started is 0, so a new SecretEncounter's sub-encounter reads as Started rather than as unset.
/// </summary>
public enum SubEncounterState
{
    Started,
    Ongoing,
    Success,
    Failed,
    Done
};

namespace SaveData
{
    [ProtoContract()]
    public class Quest
    {
        string _name;
        QuestState _state;
        bool _alert;
        bool _initialChatOver;
        int _currentHowMany;
        int _numPartyDeaths;
        DateTime _startTime;


        [ProtoMember(1)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [ProtoMember(2)]
        public QuestState State
        {
            get { return _state; }
            set { _state = value; }
        }

        [ProtoMember(3)]
        public bool Alert
        {
            get { return _alert; }
            set { _alert = value; }
        }

        [ProtoMember(4)]
        public bool InitialChatOver
        {
            get { return _initialChatOver; }
            set { _initialChatOver = value; }
        }

        [ProtoMember(5)]
        public int CurrentHowMany
        {
            get { return _currentHowMany; }
            set { _currentHowMany = value; }
        }

        [ProtoMember(6)]
        public int NumPartyDeaths
        {
            get { return _numPartyDeaths; }
            set { _numPartyDeaths = value; }
        }

        /// <summary>
        /// Until assigned, this holds DateTime.MinValue, so an unset start time shows only as that
        /// value.
        /// </summary>
        [ProtoMember(7)]
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
    }

    [ProtoContract()]
    public class SecretEncounter
    {
        string _name;
        SecretEncounterState _state;
        int _subEncounterIndex;
        SubEncounterState _subEncounterState;
        bool _initialChatOver;
        

        [ProtoMember(1)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [ProtoMember(2)]
        public SecretEncounterState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// This is not checked against any list of sub-encounters; its range is up to the code that
        /// advances it.
        /// </summary>
        [ProtoMember(3)]
        public int SubEncounterIndex
        {
            get { return _subEncounterIndex; }
            set { _subEncounterIndex = value; }
        }

        [ProtoMember(4)]
        public SubEncounterState SubEncounterState
        {
            get { return _subEncounterState; }
            set { _subEncounterState = value; }
        }

        [ProtoMember(5)]
        public bool InitialChatOver
        {
            get { return _initialChatOver; }
            set { _initialChatOver = value; }
        }
    }

}
