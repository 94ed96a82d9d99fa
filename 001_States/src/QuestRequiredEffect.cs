/*
 * Serializable pairing of a background effect name with a quest name.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class QuestRequiredEffect  {

	public string bgEffectName;
	public string questName;
}
