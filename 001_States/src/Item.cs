/*
 * Item data and rules for a game item component: equipment slots, shop visibility and prices, loot
 * eligibility, localized names and descriptions, attribute lookup and the use of consumables. A
 * charm item attached to an item adds its attributes to non-offensive gear, or gives weapons its
 * first critical condition. The enchantment level adds generated attributes flagged as
 * enchantment. GetCopyWithModifiers clones an item only when a charm or a different enchantment is
 * asked for. Equality compares name, charm, enchantment and item level rather than identity.
 * UseItem applies a usable item's effects to a party member and removes it from the inventory.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class ItemConditionHelper
{
	public Condition condition;
	public int level;
	public Condition.AttributeRollType rolltype;
}

public class Item : MonoBehaviour {

	/// <summary>
	/// Groups item types for enchantments and charms: weapons are offensive, shields and armor
	/// defensive, and everything else other.
	/// </summary>
	private enum EquipmentClass
	{
		Defensive,
		Offensive,
		Other,
	}

	private static Item _mysteryItem;

	[ContextMenu("UpdatePrefabs")]
	public void UpdatePrefabs()
	{
	}

	/// <summary>
	/// Built on first access and then reused. It is hidden from the store and has a single
	/// MysteryItem enchant attribute.
	/// </summary>
	public static Item MysteryResult
	{
		get
		{
			if (_mysteryItem == null)
			{
				_mysteryItem = new GameObject("MysteryItem").AddComponent<Item>();
				_mysteryItem.image = "crafting_unknownresult";
				_mysteryItem.hideOnStore = true;
                _mysteryItem.itemType = global::ItemType.Unknown;
				// The list must exist before AddEnchantAttribute, which appends to it.
				_mysteryItem.attributes = new List<ItemAttribute>();
				_mysteryItem.AddEnchantAttribute(ItemAttributeType.MysteryItem);
				_mysteryItem.criticalConditions = new List<Condition>();

			}
			return _mysteryItem;
		}
	}

	public List<ItemConditionHelper> PassiveConditions { get { return passiveConditions; } }
	public List<Condition> CriticalConditions { get { return criticalConditions;} }
	
	[SerializeField] bool hideOnStore;
	[SerializeField] bool _canOnlyBeCrafted;
	[SerializeField] bool cannotBeSold;
	[SerializeField] bool _unique;
	[SerializeField] int itemLevel;
	[SerializeField] int enchantmentLevel;
	[SerializeField] bool _strongEnchantments;
	[SerializeField] string image;
	[SerializeField] int price = 1;
	[SerializeField] ItemType itemType;
	[SerializeField] bool targetable;

	public ItemType ItemType 
	{
		get { return itemType; }
	}

	[SerializeField] int duration;
	[SerializeField] string charmNamePrefix;
	
	[SerializeField] Item charmItem;
	[SerializeField] string buffEffectName;
	
	[SerializeField] List<ItemConditionHelper> passiveConditions;
	[SerializeField] List<Condition> criticalConditions;

	[SerializeField] List<ItemAttribute> attributes;
	[SerializeField] List<Condition.ConditionType> removeConditions;

	public string BuffEffectName 
	{
		get {return buffEffectName;}
	}

	public Item CharmItem 
	{
		get { return charmItem; }
	}

    public bool EquipsInHand
    {
        get
        {
            // Shields and weapons count as held in hand; armor and trinkets do not.
            return itemType == global::ItemType.Shield || IsWeapon;
        }
    }

    public bool IsOneHanded
    {
        get
        {
            return _slotRequirement == 1;
        }
    }

    public bool IsTwoHanded
    {
        get
        {
            return _slotRequirement == 2;
        }
    }

    public bool Targetable
    {
        get
        {
         return targetable;
        }
    }

	public bool CanBeSold 
	{
		get { return !cannotBeSold; }
	}

	public bool IsUnique
	{ get { return _unique; } }

	public bool CanOnlyBeCrafted
	{ get { return _canOnlyBeCrafted; } }

	public bool IsWeapon
	{
		get 
		{ 
			return itemType == global::ItemType.Weapon;
		}
	}

	/// <summary>
	/// Hand slots the item needs: 1 means one-handed and 2 two-handed, while 0 makes even equipment
	/// types not equipable.
	/// </summary>
	[SerializeField] int _slotRequirement = 1;

	public int SlotRequirement
	{
		get { return _slotRequirement; }
	}
	
	[SerializeField] int criticalLevel;

	public int CriticalLevel
	{
		get { return criticalLevel; }
	}

	public int ItemLevel
	{
		get { return itemLevel; }
	}

	public int Price
	{
		get { return price; }
	}

	public int Duration 
	{
		get {return duration;}
	}

	public bool CanAttackBackRow
	{
		get
		{
			// True only if some attribute is CanAttackBackRow with its bool set. It reads the
			// item's own list, without charm attributes.
			return attributes.Find(X => {bool isTrue = true; return (X.type == ItemAttributeType.CanAttackBackRow && X.boolValue==isTrue);}) != null;
		}
	}

	public bool IsEquipable
	{
		get 
		{
			// Only trinkets, weapons, shields and armor with a slot requirement above zero can be
			// equipped.
			switch (itemType)
			{
                case global::ItemType.Trinket:
				case global::ItemType.Weapon:
				case global::ItemType.Shield:
				case global::ItemType.Armor:
                    return _slotRequirement > 0;
			}
			return false;
		}
	}

	public bool HideOnStore
	{
		// Unique, craft-only and flagged items are hidden, and so is any item above the shop level
		// limit from GameManager.
		get {return _unique || _canOnlyBeCrafted || hideOnStore || itemLevel > GameManager.Instance.MaxShopItemLevel;}
	}

	public string ItemNameId()
	{
		return name;
	}

	public string ItemName(int howMany=1)
	{
		// With howMany 3, an item named Sword looks up Item_Plural_Sword; with 1 or less it looks
		// up Item_Name_Sword.
		string nameKey = (howMany <= 1) ? "Item_Name_" + name : "Item_Plural_" + name;
		// A charm adds its prefix and a space before the name. A positive enchantment appends "
		// +N", so level 2 ends in " +2".
		return ((charmItem) ? charmItem.charmNamePrefix + " " : string.Empty) + Language.Get(nameKey, "Items") + ((enchantmentLevel > 0)? " +" + enchantmentLevel.ToString() : string.Empty);
	}

	public int SellPrice
	{
		get
		{				
			// Half of the base price, plus the charm's price, plus the price of the first craft
			// scroll of the same level for enchanted non-scroll items. Integer division rounds
			// down, so 10 + 4 + 7 = 21 sells for 10.
			int sp = Price;
			if (charmItem!=null)
				sp += charmItem.Price;
			if (ItemType != global::ItemType.CraftScroll && EnchantmentLevel > 0)
			{
				// First throws when nothing matches, so the library needs a CraftScroll for every
				// enchantment level in use.
				Item scroll = GameLibrary.Instance.dicItem.Values.First<Item>(X=>X.EnchantmentLevel == EnchantmentLevel && X.ItemType == global::ItemType.CraftScroll);

				if (scroll != null)
					sp += scroll.Price;
			}

			sp /= 2;
			return sp;
		}
	}

	public bool CanBeLoot(List<ItemType> allowedTypes, int maxLevel, bool allowUnique = false)
	{
		// Craft-only items never drop. Unique items drop only when allowed and the party does not
		// already have one. Items above maxLevel never drop.
		if ((_canOnlyBeCrafted) || (_unique && (!allowUnique || GameManager.Instance.PartyHasItem(this)) || itemLevel > maxLevel))
			return false;
			
		// A null type list allows any type.
		return ((allowedTypes == null) || (allowedTypes.Contains(itemType)));
	}

	public string Description 
	{
		get 
		{
			string v = Language.Get("Item_Description_" + name, "Items");
			// A looked-up text containing the #!# marker yields null instead of text.
			return v.Contains("#!#")? null : v;
		}
	}

    public string UseDescription
    {
        get
        {
            string v = string.Empty;

            int index = 0;
			
			// Each CauseCondition attribute takes the next passiveConditions entry in order and
			// shows its icon tag and name, so that list needs at least as many entries. Other
			// attributes add their own Description, and each line ends with a newline.
			foreach (var attr in attributes)
            {
				if (attr.type == ItemAttributeType.CauseCondition)
				{
                    v += "[icon_" + passiveConditions[index].condition.condition.ToString().ToLower() + "]"  + Language.Get(passiveConditions[index].condition.ConditionNameKey, "Interface");
                    index++;
                }
                else
				{
					v += attr.Description;
				}
				v +=  "\n";
            }
            
            return v;
        }
    }

	public int PriceWithDiscounts
	{
		get 
		{
			// Starts from full price and subtracts each player's passive shop discount, adding the
			// discounts rather than multiplying them. With price 100 and discounts 0.1 and 0.05,
			// the result is RoundToInt(85) = 85.
			float totalPriceAfterDiscounts = 1f;

			foreach (Character c in GameManager.Instance.allPlayers)
			{
				totalPriceAfterDiscounts -= c.PassiveLessShopCost();
			}
            
            return Mathf.RoundToInt(Price * totalPriceAfterDiscounts);
		}
	}

	public string SpriteName
	{
		// An image name ending in 0 has that digit swapped for the enchantment level, so sword0 at
		// level 2 becomes sword2. Other names are used unchanged.
		get {return (image.EndsWith("0"))? image.Substring(0, image.Length -1) + enchantmentLevel : image;}
	}

	public List<Condition> CriticalConditionsWithEnchant
	{
		get
		{
			// A new list, so adding the enchantment condition leaves criticalConditions untouched.
			List<Condition> conds = new List<Condition>(criticalConditions);

			Condition e = EnchantmentCondition;
			
			if (e!=null)
				conds.Add(e);

			return conds;
		}
	}

	public Condition EnchantmentCondition
	{
		get
		{
			// Only offensive items take a charm's first critical condition. Defensive and other
			// items get the charm's attributes instead, through Attributes.
			if (charmItem && charmItem.criticalConditions.Count > 0 && GetItemClass() == EquipmentClass.Offensive)
				return charmItem.criticalConditions[0];
			
			return null;
		}
	}

	public List<ItemAttribute> Attributes
	{
		get
		{
			// Copies the item's own list, then appends the charm's attributes for non-offensive
			// items. The result may hold several entries of the same type.
			List<ItemAttribute> atts = new List<ItemAttribute>(attributes);

			if (OkToAddCharmAttributes)
				atts.AddRange(charmItem.attributes);

			return atts;
		}
	}

	/// <summary>
	/// Charm attributes apply to every item with a charm except weapons, which get only the charm's
	/// critical condition.
	/// </summary>
	bool OkToAddCharmAttributes { get { return charmItem && GetItemClass() != EquipmentClass.Offensive; } }

	public List<ItemAttribute> MergedAttributes
	{
		get
		{
			List<ItemAttribute> ats = new List<ItemAttribute>();

			// Each attribute merges into the first collected one of the same type. When Merge
			// reports failure, it is added as a separate clone. Collecting clones keeps later
			// merges from changing the item's own attributes.
			foreach (ItemAttribute attr in Attributes)
			{
				ItemAttribute other = ats.Find(X=>X.type == attr.type);
				if (other!=null)
				{
					bool succesfull = other.Merge(attr);

					if (!succesfull)
						ats.Add(attr.Clone());
				}
				else
				{
					ats.Add(attr.Clone());
				}
			}

			return ats;
		}
	}

	public float GetFloatAttribute(ItemAttributeType attribute)
	{
		// Sums every matching floatValue on the item, plus the charm's total when charm attributes
		// apply. No match gives 0.
		var all = attributes.Where(a=>a.type == attribute).Select(a=>a.floatValue);
		var sum = all.Sum();
		
		if (OkToAddCharmAttributes)
			sum+=charmItem.GetFloatAttribute(attribute);
		
		return sum;
	}
	
	public int GetIntAttribute(ItemAttributeType attribute)
	{
		var all = attributes.Where(a=>a.type == attribute).Select(a=>a.intValue);
		var sum = all.Sum();
		
		if (OkToAddCharmAttributes)
			sum+=charmItem.GetIntAttribute(attribute);
		
		return sum;
	}
	
	public string GetStringAttribute(ItemAttributeType attribute)
	{
		var all = attributes.Where(a=>a.type == attribute).Select(a=>a.stringValue);
		// Takes the first matching string; the charm is consulted only when that is null.
		var sum = all.FirstOrDefault();
		
		if (OkToAddCharmAttributes && sum == null)
			sum = charmItem.GetStringAttribute(attribute);
		
		return sum;
	}
	
	public bool GetBoolAttribute(ItemAttributeType attribute)
	{
		var all = attributes.Where(a=>a.type == attribute).Select(a=>a.boolValue);
		// True if any matching attribute is true on the item or, where charm attributes apply, on
		// its charm.
		var sum = all.Any(X=>X);
		
		if (OkToAddCharmAttributes)
			sum|=charmItem.GetBoolAttribute(attribute);
		
		return sum;
	}
		
	public Item GetCopyWithModifiers(string charmStoneName, int enchantmentLevel)
	{
		Item i = null;

		// The source is cloned only when a charm is named or the enchantment changes. Otherwise
		// this same instance is returned.
		bool hasCharm = !string.IsNullOrEmpty(charmStoneName);

		if (hasCharm ||  enchantmentLevel != this.enchantmentLevel)
		{
			i = Instantiate(this) as Item;
			// Instantiate renames the copy, so the name is restored: equality, hashing and
			// localization keys all use it.
			i.name = this.name;
		}

		if (hasCharm)
		{
			Item charm = null;
			// An unknown charm name leaves charmItem null.
			GameLibrary.Instance.dicItem.TryGetValue(charmStoneName, out charm);
			i.charmItem = charm;
		}

		if (enchantmentLevel != this.enchantmentLevel)
			i.EnchantmentLevel = enchantmentLevel;

		return (i != null)? i : this;
	}

	public override bool Equals (object o)
	{
		Item other = o as Item;
		if (other == null)
			return false;
		
		// Uses the == operator below, so items with equal name, charm, enchantment and item level
		// are equal.
		return this == other;
	}
	
	public override int GetHashCode ()
	{
		// Hashes by name only, which stays consistent with ==, since equal items always share a
		// name.
		return name.GetHashCode();
	}

	/// <summary>
	/// Bonus per enchantment level: one-handed weapons 1 (2 if strong), two-handed weapons 3 (4 if
	/// strong), armor 2 and anything else 1. A weapon with any other slot count falls through to 1.
	/// </summary>
	int EnchantmentValueMultiplier
	{
		get
		{
			switch (itemType)
			{
			case global::ItemType.Weapon:
				if (_slotRequirement == 1)
				{
					return _strongEnchantments? 2 : 1;
				}
				else if (_slotRequirement == 2)
				{
					return _strongEnchantments? 4 : 3;
				}
				break;
			case global::ItemType.Armor:
				return 2;
			}
			return 1;
		}
	}

	public int EnchantmentLevel
	{
		get
		{
			return enchantmentLevel;
		}
		private set
		{
			// Setting the same level returns at once, so the attributes are not rebuilt.
			if (enchantmentLevel == value)
				return;
		
			//Remove old enchantment attribute
			attributes.RemoveAll(X=>X.enchantment);

			//Add new enchant attribute;
			var eClass = GetItemClass();
			
			// A strong two-handed weapon at level 3 gets Damage 12 and Threat 12, and armor at
			// level 3 gets ResistDamage 6. Other item classes get no enchant attribute but still
			// store the level.
			if (eClass == EquipmentClass.Offensive)
			{
				AddEnchantAttribute(ItemAttributeType.Damage).intValue = value * this.EnchantmentValueMultiplier;
				AddEnchantAttribute(ItemAttributeType.Threat).intValue = value * this.EnchantmentValueMultiplier;
			}
			else if (eClass == EquipmentClass.Defensive)
			{
				AddEnchantAttribute(ItemAttributeType.ResistDamage).intValue = value * this.EnchantmentValueMultiplier;
			}
			
			enchantmentLevel = value;
		}
	}

	ItemAttribute AddEnchantAttribute(ItemAttributeType type)
	{
		// The enchantment flag lets the EnchantmentLevel setter strip these attributes before
		// adding new ones.
		ItemAttribute atr = new ItemAttribute();
		atr.type = type;
		atr.enchantment = true;
		
		attributes.Add(atr);
		return atr;
	}

    public void UseItem(int playerIndex)
    {
		// An unknown player index makes the call do nothing.
		if (!GameManager.Instance.players.ContainsKey(playerIndex))
		{
			return;
		}

        Character c = GameManager.Instance.players[playerIndex];

		if (itemType == global::ItemType.Usable)
        {
			// Resurrect is a percentage of max HP and works only on a dead character: 50 with
			// maxHP 200 sets hpTarget to 100.
			int rez = GetIntAttribute(ItemAttributeType.Resurrect);

            if (rez > 0 && c.isDead)
            {
                c.isDead = false;
                c.hpTarget = Mathf.RoundToInt(c.maxHP * (rez / 100f));                
            }

            int heal = GetIntAttribute(ItemAttributeType.Heal);

            if (heal != 0)
            {
                // Potion passives scale the effect: heal 40 with a 0.25 bonus heals RoundToInt(50)
                // = 50.
                c.Heal(Mathf.RoundToInt(heal * (1 + c.PassiveExtraPotionEffect())));
            }

            int healMana = GetIntAttribute(ItemAttributeType.RecoverMana);

            if (healMana != 0)
            {
                c.RecoverMana(Mathf.RoundToInt(healMana * (1 + c.PassiveExtraPotionEffect())));
            }
            
            int extraXp = GetIntAttribute(ItemAttributeType.ExtraXpWhenUsed);

            if (extraXp > 0)
            {
                c.GainExp(Mathf.RoundToInt (extraXp * (1 + c.PassiveExtraPotionEffect())));
            }

            for (int i = 0; i < removeConditions.Count; i++)
            {
                c.RemoveCondition(removeConditions[i]);
            }                 

            // Timed buffs are made only in battle. Each stat is the item's attribute scaled by the
            // potion bonus and rounded, while steal and percentage values stay floats.
            if (MasterManager.Instance.IsInBattleMode && duration > 0)
            {
                GameObject buffHolder = new GameObject("buff-" + name);
                Buff buff = buffHolder.AddComponent<Buff>();

                buffHolder.transform.parent = c.transform;
                buff.audioEffect = string.Empty;

                buff.timer = Mathf.RoundToInt(Duration * (1 + c.PassiveExtraPotionEffect()));
                buff.attack = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.Damage) * (1 + c.PassiveExtraPotionEffect()));
                buff.hp = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.ExtraHP) * (1 + c.PassiveExtraPotionEffect()));
                buff.mp = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.ExtraMp) * (1 + c.PassiveExtraPotionEffect()));

                buff.aggro = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.Threat) * (1 + c.PassiveExtraPotionEffect()));
                buff.heal = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.Heal) * (1 + c.PassiveExtraPotionEffect()));
                buff.recoverMana = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.RecoverMana) * (1 + c.PassiveExtraPotionEffect()));
                buff.critical = Mathf.RoundToInt(GetIntAttribute(ItemAttributeType.Critical) * (1 + c.PassiveExtraPotionEffect()));
                buff.mpSteal = GetFloatAttribute(ItemAttributeType.MpSteal) * (1 + c.PassiveExtraPotionEffect());
                buff.hpSteal = GetFloatAttribute(ItemAttributeType.HpSteal) * (1 + c.PassiveExtraPotionEffect());
                buff.hpPercentage = GetFloatAttribute(ItemAttributeType.ExtraHpPercentage) * (1 + c.PassiveExtraPotionEffect());
                buff.mpPercentage = GetFloatAttribute(ItemAttributeType.ExtraMpPercentage) * (1 + c.PassiveExtraPotionEffect());

                GameObject buffEffectHolder = null;
                
                buffEffectHolder = c.CreateEffect(BuffEffectName, true, string.Empty, false, false);
                buffEffectHolder.gameObject.name += "-buff";
                
                buff.Activate(c, buffEffectHolder);

            }

            // CauseCondition works as a flag here: any positive total activates a fresh copy of
            // every passive condition at its helper's level.
            if (MasterManager.Instance.IsInBattleMode && GetIntAttribute(ItemAttributeType.CauseCondition)> 0)
            {
                foreach (ItemConditionHelper condHelper in PassiveConditions)
                {

                    // Cloned so each use activates its own instance, under the source condition's
                    // name.
                    Condition cond = Instantiate(condHelper.condition) as Condition;
                    cond.name = condHelper.condition.name;

                    cond.Activate(c, condHelper.level);
                }
            }

            // Removal from the inventory comes after all effects have been applied.
            GameManager.Instance.RemoveItemFromInventory(this);
			MediaLibrary.Instance.PlayUseItemSound();

            // This effect is created whenever buffEffectName is set, separately from the timed
            // buff's effect above.
            if (buffEffectName != string.Empty)
                c.CreateEffect(BuffEffectName, true, string.Empty, false, false);

			StatsCenter.UsedConsumable(this);
        }
        else
        {
            // Non-usable items only add their Heal and RecoverMana totals to the character's
            // accumulated values, and nothing is removed from the inventory.
            c.acuHeal += GetIntAttribute(ItemAttributeType.Heal);
            c.acuRecoverMana += GetIntAttribute(ItemAttributeType.RecoverMana);
        }
    }

	string GetText(string id)
	{
		return Language.Get(id, "DynamicDescriptions");
	}

	public bool UsableOutsideBattle
	{
		// Only usables without a duration can be used outside battle.
		get {return (ItemType == global::ItemType.Usable && Duration < 1);}
	}

	EquipmentClass GetItemClass()
	{
		if (IsWeapon)
			return EquipmentClass.Offensive;

		switch (itemType)
		{
		case global::ItemType.Shield:
		case global::ItemType.Armor:
			return EquipmentClass.Defensive;
		default:
			return EquipmentClass.Other;
		}
	}

	public void OnDestroy()
	{
		Debug.Log(name + " destroyed!");
	}
	
	/// <summary>
	/// Two items match when their name, charm item, enchantment level and item level all match.
	/// Charms are compared with this same operator. One null side and one non-null side gives
	/// false.
	/// </summary>
	public static bool operator ==(Item i1, Item i2)
	{
		//If both are null, or both are same instance, return true. 
		if ((object)i1 == null ^ (object)i2 == null) return false;
		
		if (System.Object.ReferenceEquals(i1, i2))
			return true;
		
		
		if (i1.name != i2.name)
			return false;
		
		if (i1.charmItem != i2.charmItem)
			return false;
		
		
		if (i1.enchantmentLevel != i2.enchantmentLevel)
			return false;
		
		if (i1.itemLevel != i2.itemLevel)
			return false;
		
		return true;
	}
	
	public static bool operator !=(Item i1, Item i2)
	{
		return !(i1==i2);
	}
}
