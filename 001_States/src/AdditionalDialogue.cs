/*
 * Builds extra dialogue lines and splices them into an existing chat list once a named quest or
 * secret encounter is completed. PopulateChatType reads numbered localization rows from the
 * current campaign's sheet into chats. AddAdditionalDialogue then inserts those chats right after
 * the chat whose key matches localizationKey, so populating has to happen first for the insert to
 * add any lines. UseAdditionalDialogue decides from game progress whether the extra lines apply.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BasicTools.ButtonInspector;
using BasicTools.JalririaDataReader;
using JalririaTools;
using System.Linq;
using I2.Loc;
using UnityEngine.UI;

[Serializable]
public class AdditionalDialogue
{
    public string localizationKey;
    public string adKey;

    public AdditionalDialogueTrigger triggerType;
    public string triggerName;

    public List<Chat> chats;

    /// <summary>
    /// True only for quest or secretencounter triggers whose target named by triggerName is
    /// completed; any other trigger type yields false.
    /// </summary>
    public bool UseAdditionalDialogue
    {
        get
        {
            if (triggerType == AdditionalDialogueTrigger.quest)
            {
                return GameManager.Instance.IsQuestCompleted(triggerName);
            }

            if (triggerType == AdditionalDialogueTrigger.secretencounter)
            {
                return GameManager.Instance.IsSecretEncounterCompleted(triggerName);
            }

            return false;
        }
    }

    public void AddAdditionalDialogue(List<Chat> list)
    {
        // Only the first matching chat counts and the new lines go directly after it, so for A, B,
        // C with B matching the result is A, B, then chats, then C.
        var index = list.FindIndex(X=> X.key == localizationKey);

        if (index > -1)
        {
            list.InsertRange(index+1, chats);
        }
        else
        {
            Debug.Log("Error additional dialogue not found. Check localizationKey parameter.");
        }
    }

    public void PopulateChatType()
    {
        string source = GameManager.Instance.currentCampaign.name;
        // Row keys follow localizationKey_adKey_N with N counting from 1; localizationKey "intro"
        // and adKey "a" give intro_a_1, intro_a_2 and so on.
        string origSequenceKey = localizationKey + "_" + adKey;

        chats = new List<Chat>();
        int ind = 1;

        // Reading stops at the first index with no usable row, so a gap in the numbering ends the
        // dialogue there and later rows are never read.
        while (true)
        {
            bool searchPhase = true;
            bool searchPhasePC;

            if (GameManager.Instance.IsPC)
            {
                searchPhasePC = true;
            }
            else
            {
                searchPhasePC = false;
            }

            string seqKey = origSequenceKey + "_" + ind;
            // A lookup result containing "#!#" is treated as a missing row.
            if (Language.Get(seqKey, source).Contains("#!#"))
            {
                searchPhase = false;
            }

            // On PC a key with an "_PC" suffix replaces the base key when it exists. Off PC
            // searchPhasePC stays false, so the loop ends as soon as the base key is missing.
            if (GameManager.Instance.IsPC)
            {
                string pcSeqKey = origSequenceKey + "_" + ind + "_PC";
                if (Language.Get(pcSeqKey, source).Contains("#!#"))
                {
                    searchPhasePC = false;
                }
                else
                {
                    seqKey = pcSeqKey;
                }
            }

            // break if search phases are false
            if ((!searchPhase && !searchPhasePC))
                break;

            string rowNPCspriteName = Language.GetFromCache(LanguageCode.AA, seqKey, source);

            // variable to check if row has random replacement
            string rowAddRandomReplace = Language.GetFromCache(LanguageCode.AB, seqKey, source);

            string rowMood = Language.GetFromCache(LanguageCode.AY, seqKey, source);

            // this is the key what will get used in actual chat
            string chatKey = string.Empty;

            int speakerInd = -1;

            // check for random replacement
            if (rowAddRandomReplace == "1")
            {
                // lists for random replacements
                var possibleKeys = new List<string>();
                var possibleSpeakerIndexes = new List<int>();

                // loop characters in group
                foreach (KeyValuePair<int, Character> player in GameManager.Instance.players)
                {
                    string personalizedKey = seqKey + "_" + player.Value.CharacterName(1).ToLower();

                    if (!Language.Get(personalizedKey, source).Contains("#!#"))
                    {
                        possibleKeys.Add(personalizedKey);
                        possibleSpeakerIndexes.Add(player.Key);
                    }
                }

                // if any random substitutions found
                if (possibleKeys.Count >= 1)
                {
                    int randomIndex = possibleKeys.GetRandomIndex();

                    chatKey = possibleKeys[randomIndex];
                    speakerInd = possibleSpeakerIndexes[randomIndex];
                }
                else
                {
                    // With no candidate rows the plain key is used and speakerInd stays -1.
                    chatKey = seqKey;
                }
            }
            else
            {
                chatKey = seqKey;
            }

            Chat chat = new Chat();
            chat.key = chatKey;
            chat.sheet = source;

            // Values 5 to 11 give Monster speakers with index 0 to 6; a value matching no case
            // leaves the speaker at its default.
            switch (rowAddRandomReplace)
            {
                case "0":
                    chat.speaker = Speaker.Master;
                    break;
                case "1":
                    chat.speaker = Speaker.Player;
                    break;
                case "2":
                    chat.speaker = Speaker.Monster;
                    break;
                case "3":
                    chat.speaker = Speaker.NPCLeft;
                    break;
                case "4":
                    chat.speaker = Speaker.NPCRight;
                    break;
                case "5":
                    speakerInd = 0; chat.speaker = Speaker.Monster;
                    break;
                case "6":
                    speakerInd = 1; chat.speaker = Speaker.Monster;
                    break;
                case "7":
                    speakerInd = 2; chat.speaker = Speaker.Monster;
                    break;
                case "8":
                    speakerInd = 3; chat.speaker = Speaker.Monster;
                    break;
                case "9":
                    speakerInd = 4; chat.speaker = Speaker.Monster;
                    break;
                case "10":
                    speakerInd = 5; chat.speaker = Speaker.Monster;
                    break;
                case "11":
                    speakerInd = 6; chat.speaker = Speaker.Monster;
                    break;
            }

            chat.NPCSprite = rowNPCspriteName;
            chat.index = speakerInd;

            // Mood is parsed only from a non-empty value without the missing marker; otherwise it
            // is null.
            if (!rowMood.Contains("#!#") && rowMood.Length > 0) {
                chat.mood = DungeonMasterAnimationController.Instance.StringToMood(rowMood);
            } else {
                chat.mood = null;
            }

            chats.Add(chat);

            ind++;
        }
    }
}
