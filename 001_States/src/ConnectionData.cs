/*
 * Serializable link to a destination name with a quest reference; Unlocked reports true whatever
 * UnlockQuest holds.
 */
using System;
using UnityEngine;

[Serializable]
public class ConnectionData {

	public string Destination = string.Empty;

    public Quest UnlockQuest;

    public bool Unlocked
    {
        get
        {
            return true;
        }
    }

	public override string ToString ()
	{
		return string.Format ("[ConnectionData: Unlocked={0}]", Unlocked);
	}
}
