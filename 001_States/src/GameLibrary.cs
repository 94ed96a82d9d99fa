/*
 * Holds the game's content lists (campaigns, monsters, player types, races, classes, items, DLCs)
 * as a scene singleton and answers name lookups over them. Awake sets the static instance, sorts
 * items by price and monsters by level, builds name-keyed dictionaries for both, and initializes
 * every monster and player type; later lookups depend on it having run. Place, quest and
 * secret-encounter lookups read GameManager.Instance's current campaign and add DLC content. A
 * lookup miss yields null, a fallback entry or GetRandomItem, depending on the method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameLibrary : MonoBehaviour
{

	private static GameLibrary instance;
	public List<Campaign> campaigns;
	public List<Character> monstersTypes;
	public Dictionary<string, Character> dicMonster;
	public List<Character> playersTypes;
	public List<CharacterRace> playersRaces;
	public List<CharacterClass> playersClass;
	public List<Item> items;
	public List<Condition> conditions;
	public Dictionary<string, Place> dicPlace;
	public Dictionary<string, Item> dicItem;
	public Dictionary<string, CharmStone> dicItemPrefixes;



	private Dictionary<string, string> questTexts;

	public bool isLoadingQuestsTexts;

	public GameObject paradoxLoginPopupPrefab;

	public GameObject paradoxRegisterPopupPrefab;

	public UISprite fadeToBlack;

	public UISprite fog;

	public List<DLC> DLCs;

	public static GameLibrary Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Builds a new list on every access, so each GetPlace or PlaceIsValid call rebuilds it. It is
	/// empty when GameManager.Instance is null, and uses the first campaign's places when there is
	/// no current campaign.
	/// </summary>
	public List<Place> places {
		get {
			List<Place> list = new List<Place> ();

			if (GameManager.Instance != null) {

				if (GameManager.Instance.currentCampaign != null) {
					list.AddRange (GameManager.Instance.currentCampaign.places);
				} else {
					list.AddRange (instance.campaigns [0].places);
				}
					

				// DLC places are added for all DLCs under this one flag, without checking each
				// DLC's Unlocked as the quest lookups do.
				if (GameManager.Instance.IsDDELocationUnlocked) {
					foreach (DLC dlc in DLCs) {

						list.AddRange (dlc.places);
					}
				}
			}
		

			return list;
		}
	}

	void Awake ()
	{
		instance = this;

		// Subtraction comparer sorts ascending: prices 50 and 30 give 20, so the item priced 30
		// comes first.
		items.Sort ((Item x, Item y) => {
			return x.Price - y.Price;
		});

		dicItem = new Dictionary<string, Item> ();
		foreach (Item i in items) {
			// On duplicate names the first entry is kept, which after the sort is the cheapest
			// one.
			if (!dicItem.ContainsKey (i.name)) {
				dicItem.Add (i.name, i);
			}
		}

		dicMonster = new Dictionary<string, Character> ();
		monstersTypes.Sort ((Character m1, Character m2) => {
			return m1.Level - m2.Level;
		});
		foreach (Character m in monstersTypes) {
			m.Initialize ();
			// Unlike items, a duplicate monster name makes Add throw here.
			dicMonster.Add (m.name, m);
		}
		foreach (Character m in playersTypes) {
		
			m.Initialize ();
		}
	}

	public Place GetPlace (string name)
	{
		Place p = places.Find ((Place obj) => {
			return obj.name == name;
		});

		if (p != null) {
			return p;
		}
		Debug.LogWarning ("PLACE NOT FOUND! " + name);
		return null;
	}

	public bool PlaceIsValid (string name)
	{
		Place p = places.Find ((Place obj) => {
			return obj.name == name;
		});

	
		return p != null;
	}

	public Place GetPlaceFromAllCampaigns (string name)
	{
	

		foreach (Campaign c in campaigns) {
			Place p = c.places.Find ((Place obj) => {
				return obj.name == name;
			});
		
			if (p != null) {
				
				return p;
			}
		}
	
		Debug.LogError ("PLACE NOT FOUND! " + name);
		// The fallback goes through GetPlace, so the initial place is searched in the current
		// place list, not in the first campaign alone.
		return GetPlace (campaigns [0].initialPlace);
	}

	public Item GetItem (string name, bool doNotReturnPlaceHolder = false)
	{
		if (dicItem.ContainsKey (name)) {
			return dicItem [name];
		}

		// With the flag set, a miss returns null; otherwise it returns the "Light Healing Potion"
		// entry, which must be present in items.
		if (doNotReturnPlaceHolder) {
			Debug.LogError ("ITEM NOT FOUND! " + name);
			return null;
		}
	
		Debug.LogError ("ITEM NOT FOUND! " + name);
		return dicItem ["Light Healing Potion"];
	}



	public Character GetMonster (string name)
	{
		// Linear, case-insensitive scan matching either the dictionary key or the sprite name; the
		// first hit in enumeration order wins.
		foreach (KeyValuePair<string, Character> k in dicMonster) {
			if (k.Key.ToLower () == name.ToLower () || k.Value.spriteName.ToLower () == name.ToLower ()) {
				return k.Value;
			}
		}

		Debug.LogError ("MONSTER NOT FOUND! " + name);
		return null;
	}

	public Character GetPlayerByName (string name)
	{
		Character c = playersTypes.Find ((Character obj) => {
			return obj.name == name;
		});
	
		// An unknown name falls back to GetRandomItem instead of null; the class and race lookups
		// below follow the same rule.
		return (c != null) ? c : playersTypes.GetRandomItem ();
	}

	public CharacterClass GetClassByName (string name)
	{
		CharacterClass c = playersClass.Find ((CharacterClass obj) => {
			return obj.name == name;
		});
	
		return (c != null) ? c : playersClass.GetRandomItem ();
	}

	public CharacterRace GetRaceByName (string name)
	{
		CharacterRace c = playersRaces.Find ((CharacterRace obj) => {
			return obj.name == name;
		});
		return (c != null) ? c : playersRaces.GetRandomItem ();
	}

	public List<Quest> GetAllQuests ()
	{

		List<Quest> list = new List<Quest> ();
		// Requires a current campaign; quests from each DLC are added only when that DLC's
		// Unlocked is true.
		list.AddRange (GameManager.Instance.currentCampaign.quests);
		foreach (DLC dlc in DLCs) {
			if (dlc.Unlocked) {
				list.AddRange (dlc.quests);
			}
		}
		return list;
	}

	public Quest GetQuest (string name)
	{

		List<Quest> list = new List<Quest> ();
		list.AddRange (GameManager.Instance.currentCampaign.quests);
		foreach (DLC dlc in DLCs) {
			if (dlc.Unlocked) {
				list.AddRange (dlc.quests);
			}
		}
		Quest q = list.Find ((Quest obj) => {
			return obj.name == name;
		});
		return q;
	}

	public List<SecretEncounter> SecretEncounters {

		get {
			return GameManager.Instance.currentCampaign.secretEncounters;
		}
	}

	public SecretEncounter GetSecretEncounter (string name)
	{

		SecretEncounter q = SecretEncounters.Find ((SecretEncounter X) => {
			// Matched by QuestNameId() rather than by name; returns null when nothing matches.
			return X.QuestNameId () == name;
		});
		return q;
	}

	public Skill GetSkill (string name)
	{
		// Pools skills from all classes, so the first class in list order that has a skill with
		// this name supplies it; null if none.
		List<Skill> list = new List<Skill> ();
		foreach (CharacterClass c in playersClass) {
			foreach (Skill s in c.skills) {
				list.Add (s);
			}
		}
		return list.Find ((Skill obj) => {
			return obj.name == name;
		});
	}


}
