/*
 * Serializable flags for what a place offers; battle, rest and travel default on, all others off.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class PlaceElements  {

	public bool haveInn;
	public bool haveCrafting;
	public bool haveEnchanter;
	public bool canBattle = true;
	public bool haveGatheringSpots;
	public bool haveStrangeGuy;
	public bool canRest = true;
	public bool canSearch;
	public bool canTravel = true;
}
