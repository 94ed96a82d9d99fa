/*
 * Campaign data holder: the name, description, sprite and price, the place names used at start, by
 * default and on game over, the first and last quests, and the lists of quests, places and secret
 * encounters.
 */
using UnityEngine;
using System.Collections.Generic;

public class Campaign : MonoBehaviour
{
    public string campaignName;
    public string description;
    public string sprite;
    public int price;
    public string initialPlace;
    public string defaultPlace;
    public Quest initialQuest, endQuest;
    public string gameOverPlace;
    public List<Quest> quests;
    public List<Place> places;
    public List<SecretEncounter> secretEncounters;
}
