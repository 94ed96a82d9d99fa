/*
 * Each slot is a Place that ties a slot object to the monster on it. Every query and move reads
 * the Slots property, which finds or builds the slot objects on first use. New monsters only come
 * in through PutMonster, which clones a prefab under the slots' root, gives it a chat index and
 * snaps it onto its slot. The mid-battle adder then also registers the monster with the initiative
 * and the HUD. After moves and deaths, UpdateAllPositions, UpdateDepths and ResizeColliders bring
 * the slot objects' active state, draw order and tap areas back in line with the monsters.
 */
using System.Collections.Generic;
using UnityEngine;

// Holds the battle's monsters in seven slots under the scene's "MonsterSlots" object. Even slots
// stand in the front row, odd slots in the back row between them; a back-row monster is open to
// attack once neither front-row neighbour is alive. Monsters fill the slots in order and dead
// ones keep their slot until Reset or RemoveMonster.
public class MonsterManager
{
	/// <summary>
	/// Index always equals the Place's position in the slot list, and monster stays set while that
	/// monster is dead.
	/// </summary>
	public class Place
	{
		public Transform monsterSlot;
		public int index;
		public Character monster;
	}

	public const int FirstSlot = 0;
	public const int SecondSlot = 1;
	public const int ThirdSlot = 2;
	public const int FourthSlot = 3;

	private const float SlotSpacing = 60f;
	private const float BackRowHeight = 45f;

	/// <summary>
	/// Empty until FindSlots binds a root; after that it holds one Place per slot, in slot order.
	/// </summary>
	private List<Place> _slots = new List<Place>();

	/// <summary>
	/// The first read after Initialize finds or creates the "MonsterSlots" root, even in a scene
	/// that lacks it.
	/// </summary>
	private List<Place> Slots
	{
		get
		{
			FindSlots(true);
			return _slots;
		}
	}
	private Transform _parent;
	/// <summary>
	/// Handed out by PutMonster and counted up for every monster placed, MonsterCharacter or not;
	/// Reset starts it again at 0.
	/// </summary>
	private int _nextChatIndex;

	public Character LastAddedMonster { get; private set; }

	// How many can be alive at once now: every slot not held by a dead monster.
	public int TrueMaxMonsterCount
	{
		get { return Slots.FindAll(X => X.monster == null || !X.monster.isDead).Count; }
	}

	public int MonstersAlive
	{
		get { return Slots.FindAll(X => X.monster != null && !X.monster.isDead).Count; }
	}

	/// <summary>
	/// Dead monsters keep their slot, so only slots with no monster at all count as free.
	/// </summary>
	public int FirstFreeSlot
	{
		get
		{
			Place place = Slots.Find(X => X.monster == null);
			return place != null ? place.index : -1;
		}
	}

	public void Initialize()
	{
		_parent = null;
		_slots.Clear();
		FindSlots(false);
	}

	// Binds the slots under "MonsterSlots", making what is missing. Until a monster comes, a
	// scene that has no such object yet is looked at again later.
	private void FindSlots(bool create)
	{
		// Binding happens once; Initialize clears _parent and the list so the slots can be bound
		// again.
		if (_parent != null)
		{
			return;
		}
		GameObject root = GameObject.Find("MonsterSlots");
		if (root == null)
		{
			if (!create)
			{
				return;
			}
			root = new GameObject("MonsterSlots");
		}
		_parent = root.transform;
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < _parent.childCount; i++)
		{
			children.Add(_parent.GetChild(i));
		}
		// Existing children are reused in child order as slot i. For seven slots, new ones sit at
		// x = -180 for slot 0, 0 for slot 3 and 180 for slot 6, with back-row slots 45 higher.
		for (int i = 0; i < Constants.MaxMonsters; i++)
		{
			Transform slot = i < children.Count ? children[i] : null;
			if (slot == null)
			{
				GameObject go = new GameObject("MonsterSlot" + (i + 1));
				go.AddComponent<BoxCollider>();
				slot = go.transform;
				slot.parent = _parent;
				slot.localScale = Vector3.one;
				slot.localPosition = new Vector3((i - (Constants.MaxMonsters - 1) * 0.5f) * SlotSpacing, IsInFrontRow(i) ? 0f : BackRowHeight);
			}
			// The loop variable is copied so each tap handler keeps its own slot index.
			int index = i;
			UIEventListener.Get(slot.gameObject).onClick = X => BattleManager.Instance.MonsterTap(index);
			slot.gameObject.SetActive(false);
			Place place = new Place();
			place.monsterSlot = slot;
			place.index = i;
			_slots.Add(place);
		}
	}

	public void Reset()
	{
		// With false, Reset never creates a root; with none bound, _slots is empty and nothing is
		// removed.
		FindSlots(false);
		for (int i = 0; i < _slots.Count; i++)
		{
			RemoveMonster(i);
		}
		_nextChatIndex = 0;
		LastAddedMonster = null;
	}

	public void AddMonster(Character monster)
	{
		PutMonster(monster, FirstFreeSlot);
	}

	public void AddMonsterMidBattle(Character monster, int fillIndex)
	{
		// The wanted slot is used only when it exists and is empty, otherwise the first free one.
		// When no slot is free, PutMonster returns null and nothing else happens.
		int slot = fillIndex >= 0 && fillIndex < Slots.Count && Slots[fillIndex].monster == null ? fillIndex : FirstFreeSlot;
		Character added = PutMonster(monster, slot);
		if (added == null)
		{
			return;
		}
		BattleManager.Instance.Initiative.AddCharacter(added);
		UpdateDepths();
		ResizeColliders();
		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitSpeficicMonsterHUD(added);
	}

	public void AddMonsterChapeChangeBattle(Character monster, int index)
	{
		// Takes exactly this slot with no fallback, and does not touch the initiative or the HUD.
		if (PutMonster(monster, index) == null)
		{
			return;
		}
		UpdateDepths();
		ResizeColliders();
	}

	public Character GetMonsterByFillOrder(int fillIndex)
	{
		// A negative index means the monster added last, which is null after Reset or after that
		// monster was removed.
		return fillIndex < 0 ? LastAddedMonster : GetMonster(fillIndex);
	}

	public int TryGetFreeBackRowSlot()
	{
		Place place = Slots.Find(X => X.monster == null && !IsInFrontRow(X.index));
		return place != null ? place.index : -1;
	}

	public bool CanAddMonster(string monsterName)
	{
		return CanAddMonster(GameLibrary.Instance.GetMonster(monsterName), false);
	}

	// With checkSize, a monster of size S takes S + 1 of the seven places, so big monsters leave
	// room for fewer others.
	public bool CanAddMonster(Character monster, bool checkSize = false)
	{
		if (monster == null || FirstFreeSlot < 0)
		{
			return false;
		}
		if (!checkSize)
		{
			return true;
		}
		// Dead monsters still count. Adding an enemySize-2 monster beside monsters of sizes 0 and
		// 1 gives 3 + 1 + 2 = 6, which fits in seven slots.
		int taken = 1 + (int)monster.enemySize;
		Slots.ForEach(X => { if (X.monster != null) taken += 1 + (int)X.monster.enemySize; });
		return taken <= Slots.Count;
	}

	public void RemoveMonster(int index)
	{
		if (index < 0 || index >= Slots.Count)
		{
			return;
		}
		Place place = Slots[index];
		if (place.monster != null)
		{
			if (LastAddedMonster == place.monster)
			{
				LastAddedMonster = null;
			}
			Object.Destroy(place.monster.gameObject);
			place.monster = null;
		}
		place.monsterSlot.gameObject.SetActive(false);
	}

	public Character GetMonster(int index)
	{
		if (index < 0 || index >= Slots.Count)
		{
			return null;
		}
		return Slots[index].monster;
	}

	public bool IsMonsterDead(int index)
	{
		Character monster = GetMonster(index);
		// Empty slots and indexes outside the list count as dead, which IsOpenToAttack relies on
		// at the row ends.
		return monster == null || monster.isDead;
	}

	public List<Character> GetAllMonsters(bool includeDead = false)
	{
		List<Character> list = new List<Character>();
		Slots.ForEach(X => { if (X.monster != null && (includeDead || !X.monster.isDead)) list.Add(X.monster); });
		return list;
	}

	public Character GetRandomAliveMonster()
	{
		List<Character> alive = GetAllMonsters();
		return alive.Count > 0 ? alive[Random.Range(0, alive.Count)] : null;
	}

	public Character GetRandomAliveUnStunnedMonster()
	{
		List<Character> list = GetAllMonsters().FindAll(X => !X.HasCondition(Condition.ConditionType.Stun));
		return list.Count > 0 ? list[Random.Range(0, list.Count)] : null;
	}

	public Character GetFirstTargetableMonster()
	{
		List<Character> alive = GetAllMonsters();
		// A monster that is not a MonsterCharacter counts as targetable. When none is both open
		// and targetable, the first living monster is returned anyway, and null only when none
		// lives.
		Character target = alive.Find(X => IsOpenToAttack(X.Position) && (!(X is MonsterCharacter) || (X as MonsterCharacter).Targetable));
		return target != null ? target : (alive.Count > 0 ? alive[0] : null);
	}

	public Place GetSlotForMonster(Character monster)
	{
		return Slots.Find(X => X.monster == monster);
	}

	public bool IsInFrontRow(int index)
	{
		return index % 2 == 0;
	}

	public bool IsOpenToAttack(int index)
	{
		// Back slot 3 is open when slots 2 and 4 are empty or hold dead monsters.
		return IsInFrontRow(index) || (IsMonsterDead(index - 1) && IsMonsterDead(index + 1));
	}

	public bool CanPullToFrontRow(int index)
	{
		return GetMonster(index) != null && GetFreeFrontNeighbour(index) >= 0;
	}

	public void PullToFrontRow(int index)
	{
		int target = GetFreeFrontNeighbour(index);
		if (GetMonster(index) == null || target < 0)
		{
			return;
		}
		// Only the Place entries change and the monster keeps its object; Position is set before
		// positions, depths and colliders are redrawn and the HUD rebuilt.
		Character monster = Slots[index].monster;
		Slots[index].monster = null;
		Slots[index].monsterSlot.gameObject.SetActive(false);
		Slots[target].monster = monster;
		monster.Position = target;
		UpdateAllPositions(false);
		UpdateDepths();
		ResizeColliders();
		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitMonsterHUDs();
	}

	// Closes the gaps left by removed monsters (outside battle, keeping their order) and puts
	// every monster on its slot.
	public void UpdateAllPositions(bool closeGaps)
	{
		if (closeGaps && !MasterManager.Instance.IsInBattleMode)
		{
			// Dead monsters take part in the repacking, so monsters in slots 1 and 4 move to slots
			// 0 and 1 in the same order.
			List<Character> monsters = GetAllMonsters(true);
			for (int i = 0; i < Slots.Count; i++)
			{
				Slots[i].monster = i < monsters.Count ? monsters[i] : null;
			}
		}
		foreach (Place place in Slots)
		{
			if (place.monster == null)
			{
				place.monsterSlot.gameObject.SetActive(false);
				continue;
			}
			Snap(place);
			// A dead monster is still snapped, but its slot is hidden.
			place.monsterSlot.gameObject.SetActive(!place.monster.isDead);
		}
		ResizeColliders();
	}

	// Back-row monsters are drawn behind the front row.
	public void UpdateDepths()
	{
		foreach (Place place in Slots)
		{
			if (place.monster == null)
			{
				continue;
			}
			// With seven slots, the back row gets 11, 13 and 15 and the front row 20 to 26. Every
			// back-row widget draws below every front-row one, and no two slots share a depth.
			int baseDepth = (IsInFrontRow(place.index) ? 20 : 10) + place.index;
			foreach (UIWidget widget in place.monster.GetComponentsInChildren<UIWidget>(true))
			{
				widget.depth = baseDepth;
			}
		}
	}

	// Covered back-row monsters are greyed out and cannot be picked, unless the attacker reaches
	// the back row.
	public void SetMonsterGraphicsDarkening(bool canAttackBackRow)
	{
		foreach (Character monster in GetAllMonsters())
		{
			MonsterCharacter mc = monster as MonsterCharacter;
			if (mc != null)
			{
				mc.SetSpriteDark(!canAttackBackRow && !IsOpenToAttack(monster.Position));
			}
		}
	}

	// A slot is clickable while its monster lives; its collider covers the monster's sprite.
	public void ResizeColliders()
	{
		foreach (Place place in Slots)
		{
			bool alive = place.monster != null && !place.monster.isDead;
			// This hides the slots of dead or missing monsters, even ones that PutMonster or
			// ActivateMonsterSlot just showed.
			place.monsterSlot.gameObject.SetActive(alive);
			BoxCollider box = place.monsterSlot.GetComponent<BoxCollider>();
			if (!alive || box == null)
			{
				continue;
			}
			Vector2 size = GetMonsterSize(place.index);
			box.size = new Vector3(size.x, size.y, 1f);
			// Raising the centre by half the height makes the box reach from the sprite offset up
			// by the sprite's height; a sprite 80 high with zero offset gets a box from y 0 to 80.
			box.center = place.monster.spriteOffset + new Vector3(0f, size.y * 0.5f);
		}
	}

	public void ActivateMonsterSlot(int index)
	{
		if (index >= 0 && index < Slots.Count && Slots[index].monster != null)
		{
			Slots[index].monsterSlot.gameObject.SetActive(true);
			ResizeColliders();
		}
	}

	public Vector2 GetMonsterSize(int index)
	{
		Character monster = GetMonster(index);
		// A monster with no UISprite under it gets a zero size, and so a collider with no area.
		if (monster == null || monster.GetComponentsInChildren<UISprite>(true).Length == 0)
		{
			return Vector2.zero;
		}
		UISprite sprite = monster.Sprite;
		return new Vector2(sprite.width, sprite.height);
	}

	// The slot's position in the slots' space, or in world space when local is false; in battle
	// clampInBattle keeps it within the row.
	public Vector3 GetMonsterPos(int index, bool clampInBattle = false, bool local = true)
	{
		if (Slots.Count == 0)
		{
			return Vector3.zero;
		}
		// Out-of-range indexes are clamped to the nearest slot rather than refused; only an empty
		// list gives zero.
		Place place = Slots[Mathf.Clamp(index, 0, Slots.Count - 1)];
		Vector3 pos = place.monsterSlot.localPosition;
		if (place.monster != null)
		{
			pos += place.monster.spriteOffset;
		}
		if (clampInBattle && MasterManager.Instance.IsInBattleMode)
		{
			// Seven slots give maxX = 3 * 60 = 180, so an x of 200 is pulled back to 180.
			float maxX = (Slots.Count - 1) * 0.5f * SlotSpacing;
			pos.x = Mathf.Clamp(pos.x, -maxX, maxX);
		}
		// For world space, the same offset (sprite offset plus any clamping) is added unchanged to
		// the slot's world position.
		return local ? pos : place.monsterSlot.position + (pos - place.monsterSlot.localPosition);
	}

	public Vector3 GetMonsterChatPos(int chatIndex, bool clampInBattle)
	{
		// Dead monsters are searched too; when no monster has that chat index, slot 0's position
		// is used.
		Character monster = GetAllMonsters(true).Find(X => X is MonsterCharacter && (X as MonsterCharacter).ChatIndex == chatIndex);
		return GetMonsterPos(monster != null ? monster.Position : 0, clampInBattle);
	}

	private Character PutMonster(Character prefab, int index)
	{
		if (prefab == null || index < 0 || index >= Slots.Count || Slots[index].monster != null)
		{
			return null;
		}
		GameObject go = (GameObject)Object.Instantiate(prefab.gameObject);
		go.name = prefab.name.Replace("(Clone)", string.Empty);
		// Monsters sit under the slots' root rather than under a slot, so the slot's and the
		// monster's local positions share one space, which Snap relies on.
		go.transform.parent = _parent;
		go.transform.localScale = prefab.transform.localScale;
		go.SetActive(true);
		Character monster = go.GetComponent<Character>();
		MonsterCharacter mc = monster as MonsterCharacter;
		if (mc != null)
		{
			mc.InitializeMonster();
			mc.ChatIndex = _nextChatIndex;
		}
		_nextChatIndex++;
		Place place = Slots[index];
		place.monster = monster;
		// Snap also writes the slot index into the monster's Position.
		Snap(place);
		place.monsterSlot.gameObject.SetActive(true);
		LastAddedMonster = monster;
		return monster;
	}

	private void Snap(Place place)
	{
		MonsterCharacter mc = place.monster as MonsterCharacter;
		if (mc != null)
		{
			mc.SnapToSlot(place);
		}
		else
		{
			place.monster.transform.localPosition = place.monsterSlot.localPosition + place.monster.spriteOffset;
		}
		place.monster.Position = place.index;
	}

	private int GetFreeFrontNeighbour(int index)
	{
		// Only back-row slots can move forward. The lower front neighbour is tried first, and a
		// neighbour holding a dead monster is not free.
		if (IsInFrontRow(index))
		{
			return -1;
		}
		if (index - 1 >= 0 && Slots[index - 1].monster == null)
		{
			return index - 1;
		}
		if (index + 1 < Slots.Count && Slots[index + 1].monster == null)
		{
			return index + 1;
		}
		return -1;
	}
}
