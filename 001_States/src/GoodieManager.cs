/*
 * Holds the scene's goodie list as a singleton and resolves which goodie fills each slot from the
 * shared save, falling back to the slot's stat-less default. Unlock and activation state is read
 * from and written to the shared save's Goodies data in memory only; nothing here writes it to
 * disk. Active goodies also feed stat bonuses through GetPassiveBonus.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SaveData;
using UnityEngine;

public class GoodieManager : MonoBehaviour
{
	public List<Goodie> allGoodies;

	static GoodieManager _instance;
	
	void Awake()
	{
		// Instance is set only once Awake has run, so code reading it earlier gets null. Sorting
		// by spriteName fixes the order that every query below returns.
		_instance = this;
		allGoodies.Sort((X, Y) => X.spriteName.CompareTo(Y.spriteName));
	}
	
	
	public static GoodieManager Instance
	{
		get { return _instance; }
	}
	
	public IEnumerable<Goodie> GetGoodiesForSlot(GoodieSlot slot)
	{
		// Deferred query: allGoodies is filtered when the result is enumerated, not when this
		// method is called.
		var sameSlot = from g in allGoodies 
					   where g.slot == slot
					   select g;
		
		return sameSlot;
	}
	
	public Goodie GetActiveGoodieForSlot(GoodieSlot slot)
	{
		string goodieName;
		if ((SaveManager.Instance.SharedSave != null) && SaveManager.Instance.SharedSave.Goodies.ActiveGoodies.TryGetValue(slot, out goodieName))
		{
			
			// A saved name that matches no goodie makes this return null.
			return GetGoodie(goodieName);
		}
		
		var availableGoodies = GetGoodiesForSlot(slot);
		// With no saved choice, the slot's first goodie without a stat is used; First throws if
		// the slot has no such goodie.
		return availableGoodies.First(X => X.stats.type == ItemAttributeType.Nothing);;
	}
	
	public bool IsGoodieUnlocked(Goodie goodie)
	{
		// Stat-less goodies always count as unlocked, so slot defaults stay selectable.
		if (goodie.stats.type == ItemAttributeType.Nothing)
		{
			return true;
		}
		return SaveManager.Instance.SharedSave.Goodies.UnlockedGoodies.Contains(goodie.name);
	}
	
	public bool IsGoodieActive(Goodie goodie)
	{
		Goodie activeGoodie = GetActiveGoodieForSlot(goodie.slot);
		return activeGoodie.name == goodie.name;
	}
	
	public bool SetGoodieActive(Goodie goodie)
	{
		if (IsGoodieUnlocked(goodie))
		{
			// Replaces any earlier choice for the slot.
			SaveManager.Instance.SharedSave.Goodies.ActiveGoodies[goodie.slot] = goodie.name;
			return true;
		}
		return false;
	}
	
	public void DeactivateGoodieForSlot(GoodieSlot slot)
	{
		SaveManager.Instance.SharedSave.Goodies.ActiveGoodies.Remove(slot);
	}
	
	public Goodie GetGoodie(string name)
	{
		return allGoodies.Find(X => X.CachedName == name);
	}
	
	public IEnumerable<Goodie> GetAllActiveGoodies()
	{
		var activeGoodies = SaveManager.Instance.SharedSave.Goodies.ActiveGoodies;
		var currentGoodies = from g in allGoodies
							 where activeGoodies.ContainsValue(g.CachedName)
							 select g;
		
		return currentGoodies;
	}
	
	public float GetPassiveBonus(ItemAttributeType attribute, bool forGroup = false)
	{
		// Attributes that affect the group as a whole count only when forGroup is true.
		if (!forGroup && ItemAttribute.TypeAffectsGroupAsWhole(attribute))
		{
			return 0.0f;
		}
		
		var activeGoodies = GetAllActiveGoodies();
		float bonus = 0.0f;
		// Bonuses add up across active goodies. Two active goodies with float values 0.1 and 0.05
		// for the attribute give 0.15; integer values are added as floats.
		foreach (var goodie in activeGoodies)
		{
			if (goodie.stats.type == attribute)
			{
				ItemAttribute.ValueType valueType = ItemAttribute.GetValueType(attribute);
				if (valueType == ItemAttribute.ValueType.typeFloat)
				{
					bonus += goodie.stats.floatValue;
				}
				else if (valueType == ItemAttribute.ValueType.typeInt)
				{
					bonus += goodie.stats.intValue;
				}
			}
		}
		
		return bonus;
	}
	
	public Goodie GetDefaultGoodieForSlot(GoodieSlot goodieSlot)
	{
		var availableGoodies = GetGoodiesForSlot(goodieSlot);
		return availableGoodies.First(X => X.stats.type == ItemAttributeType.Nothing);
	}
}
