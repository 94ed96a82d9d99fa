using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The map: lists the places reachable from the party's place (by road, air or teleport), shows the
// picked one with its cost, and travels there. Travelling costs gold, takes a while, and a journey by
// road or air may run into a random encounter near the destination (a travel roll of the party
// decides); on arrival the current quest is told where the party is. One button per place, named
// after the place, is made from placeButtonPrefab under placeNest.
public class MapScreen : MonoBehaviour
{
	public GameObject placeButtonPrefab;
	public Transform placeNest;
	public UILabel titleLabel;
	public UILabel placeNameLabel;
	public UILabel descriptionLabel;
	public UILabel costLabel;
	public UILabel travelLabel;
	public GameObject travelButton;

	public float travelDuration = 2f;
	public int encounterRollTarget = 8;
	public float encounterDifficulty = 0.5f;

	public bool travelling { get; private set; }

	private Place.Connection selected;
	private IEnumerator travelRoutine;

	void OnEnable()
	{
		if (travelling)
			return;
		selected = null;
		Refresh();
	}

	public void Refresh()
	{
		if (titleLabel != null)
			titleLabel.text = Language.Get("Map_Title", "Interface");
		if (travelLabel != null)
			travelLabel.text = string.Empty;

		placeNest.DestroyAllChildren();

		int row = 0;
		foreach (var connection in Destinations())
		{
			var conn = connection;
			var place = GameLibrary.Instance.GetPlace(conn.placeName);
			var go = Instantiate(placeButtonPrefab) as GameObject;
			go.name = conn.placeName;
			go.transform.parent = placeNest;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector3(0f, -row++ * 40f, 0f);
			go.SetActive(true);
			var label = go.GetComponentInChildren<UILabel>();
			if (label != null)
				label.text = place.placeName + " [icon_gold]" + TravelCost(conn);
			UIEventListener.Get(go).onClick = X => Select(conn);
		}
		ShowSelected();
	}

	// The places the party can travel to now: connected to its place and shown on the map.
	public List<Place.Connection> Destinations()
	{
		var gm = GameManager.Instance;
		var r = new List<Place.Connection>();
		if (gm == null || gm.placeGO == null)
			return r;
		foreach (var conn in gm.placeGO.ConnectedTo)
		{
			if (conn.placeName == gm.Place || r.Any(X => X.placeName == conn.placeName) || !GameLibrary.Instance.PlaceIsValid(conn.placeName))
				continue;
			var place = GameLibrary.Instance.GetPlace(conn.placeName);
			if (!place.showOnMap)
				continue;
			if (place.showOnlyAfterVisit && !gm.IsPlaceVisited(place.name))
				continue;
			if (place.showOnlyAfterQuestDone != null && !gm.IsQuestCompleted(place.showOnlyAfterQuestDone.name))
				continue;
			r.Add(conn);
		}
		return r;
	}

	public int TravelCost(Place.Connection connection)
	{
		return GameManager.Instance.PlaceTravelCost;
	}

	public void Select(Place.Connection connection)
	{
		MediaLibrary.Instance.PlayTapSound();
		selected = connection;
		ShowSelected();
	}

	private void ShowSelected()
	{
		bool any = selected != null;
		if (travelButton != null)
			travelButton.SetActive(any);
		if (!any)
		{
			placeNameLabel.text = Language.Get("Map_ChooseDestination", "Interface");
			descriptionLabel.text = string.Empty;
			costLabel.text = string.Empty;
			return;
		}
		var place = GameLibrary.Instance.GetPlace(selected.placeName);
		placeNameLabel.text = place.placeName;
		descriptionLabel.text = place.description;
		costLabel.text = Language.Get("Map_TravelMethod_" + selected.travelMethod, "Interface") + " [icon_gold]" + TravelCost(selected);
	}

	public void Travel()
	{
		if (selected == null || travelling)
			return;
		var gm = GameManager.Instance;
		int cost = TravelCost(selected);
		if (!gm.CanAfford(cost))
		{
			Helper.ShowGetMoreGoldQuestion(string.Empty);
			return;
		}
		gm.SpendGold(cost);
		travelRoutine = TravelRoutine(selected);
		StartCoroutine(travelRoutine);
	}

	private IEnumerator TravelRoutine(Place.Connection connection)
	{
		var gm = GameManager.Instance;
		travelling = true;
		ScreenHelper.Instance.Trigger(PanelStates.TravelMode);
		var place = GameLibrary.Instance.GetPlace(connection.placeName);
		if (travelLabel != null)
			travelLabel.text = Language.Get("Map_Travelling", "Interface") + " " + place.placeName;
		if (travelButton != null)
			travelButton.SetActive(false);

		yield return new WaitForSeconds(travelDuration);

		travelling = false;
		travelRoutine = null;
		bool encounter = RollForEncounter(connection);
		gm.ChangePlace(connection.placeName, true, false);
		gm.IncreaseCampaignDuration(1);
		StatsCenter.TravelledRoute();
		SaveManager.Instance.SaveCampaignToDisk();

		if (encounter && place.GetMonsters().Count > 0)
		{
			BattleManager.Instance.StartRandomEncounter(connection.placeName, encounterDifficulty);
			yield break;
		}

		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
		if (gm.CurrentQuest != null)
			gm.CurrentQuest.ArrivingAt(connection.placeName);
	}

	// A journey by road or air meets monsters when the party's travel roll (d20 plus its travel
	// bonuses) stays under encounterRollTarget; a teleport or a quest that forbids travel rolls never does.
	private bool RollForEncounter(Place.Connection connection)
	{
		var gm = GameManager.Instance;
		if (connection.travelMethod == TravelMethod.ByTeleport)
			return false;
		if (gm.CurrentQuest != null && gm.CurrentQuest.doNotMakeTravelRolls)
			return false;
		int roll = Random.Range(1, 21) + gm.GetBonusToTravelRoll();
		return roll < encounterRollTarget;
	}

	// Stops a journey on the way: the party stays where it was and gets its gold back.
	public void Stop()
	{
		if (!travelling)
			return;
		StopCoroutine(travelRoutine);
		travelRoutine = null;
		travelling = false;
		if (selected != null)
			GameManager.Instance.GainGold(TravelCost(selected));
		ScreenHelper.Instance.Trigger(PanelStates.Map);
		Refresh();
	}

	public void Close()
	{
		if (travelling)
			return;
		MediaLibrary.Instance.PlayTapSound();
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}
}
