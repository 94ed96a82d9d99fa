/*
 * Runs turn-based battles on a single scene-wide instance: it builds random encounters, runs the
 * turn loop and then settles rewards or defeat. StartBattle, RandomEncounter and the quest callers
 * all go through the BattleMode coroutine. BattleMode resets the per-battle tallies, orders turns
 * through Initiative, optionally plays terrain effects, and loops until one side is gone or the
 * party runs. MonsterKilled feeds the experience, gold, quest kill and drop tallies during that
 * loop, and BattleMode's win branch turns them into bonuses and drops. IntroBattle is a reduced
 * loop with boss music and no rewards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Both actions start with an empty delegate, so they can be invoked with no subscribers and
    /// never throw on null.
    /// </summary>
    public System.Action<Character> SummonCharacter = delegate {};
    public System.Action<Character> ResurrectCharacter = delegate {};
    public InitiativeRoll Initiative = new InitiativeRoll();

    /// <summary>
    /// Set by BattleMode: true only after a win, false after running away or a defeat.
    /// </summary>
    public bool WonLastFight { get; private set; }
    public bool IsTerrainEffectInUse { get { return this._useTerrainEffects; } }

    /// <summary>
    /// Assigned in Awake with no duplicate check, so the last instance to wake is the one every
    /// caller reaches.
    /// </summary>
    private static BattleManager _instance;
    public static BattleManager Instance { get { return _instance; } }

    /// <summary>
    /// Applied to each kill's experience in MonsterKilled; at 0.75, a kill worth 200 adds 150.
    /// </summary>
    [SerializeField] private float _expBalanceMultiplier = 0.75f;
    /// <summary>
    /// When set, InitTerrainEffects turns terrain effects on every battle, skipping both the
    /// eligibility checks and the random roll.
    /// </summary>
    [SerializeField] private bool _forceTerrainEffectsOn;
	[SerializeField] private UIPanel _monsterSlots;
 	/// <summary>
 	/// UpdateMonsterSlotDepths switches the monster panel between these two depths: the default
 	/// outside battle, the battle value while a fight runs.
 	/// </summary>
 	[SerializeField] private int _monsterSlotsDepthDefault = 61;
    [SerializeField] private int _monsterSlotsDepthBattle = 52;
    public bool currentBattleIsQuestBattle;
    public List<Item> itemsDropped;
    public int biggestEnemy;
    /// <summary>
    /// Compared with GameManager.GetBattleDifficulty: any value above it picks the hard battle
    /// music, otherwise the easy one.
    /// </summary>
    [SerializeField] float _playHardMusicWhenDifficultyOver = 0.4f;

    private void Awake()
    {
        // Sets the panel to its out-of-battle depth before any battle has started.
        _instance = this;
        this.UpdateMonsterSlotDepths(false);
    }

    public Character ActiveCharacter
    {
        get
        {
            // Forwards to Initiative, so the result is only meaningful after Initiative has been
            // filled and advanced by a battle loop.
            return this.Initiative.CharWithTurn;
        }
    }

    /// <summary>
    /// Battle tallies that BattleMode zeroes at the start and MonsterKilled adds to; kept as floats
    /// so the multipliers keep fractions until the final rounding.
    /// </summary>
    private float _battleGoldGained = 0;
    private float _battleExpGained = 0;

    private bool _useTerrainEffects = false;

    private bool _inChat;

    /// <summary>
    /// Despite its name, this holds the sum of killed monsters' levels; BattleMode divides it by
    /// the monster count only on a win.
    /// </summary>
    private int _monsterLevelAvg;
    /// <summary>
    /// Counts of quest-item drops and quest-monster kills; applied to the current quest only if the
    /// party wins.
    /// </summary>
    private int _questItemDrops;
    private int _questKills;

    public void StartBattle()
    {
        // Starts a non-quest battle with whatever monsters the monster manager already holds.
        this.StartCoroutine(this.BattleMode(false));
    }

    private void EndBattle()
    {
        Debug.Log("Endbattle()");
        // Puts the monster panel back to its default depth and returns the screen to the
        // background panel.
        this.UpdateMonsterSlotDepths(false);
        ScreenHelper.Instance.Trigger(PanelStates.Background);
    }

    private void RollInitiative()
    {
        this.Initiative.Roll();
    }

    private bool CanTargetMonster(int index)
    {
        // True when the monster at the index is not dead, whatever the variable's name; both
        // checks must pass before a monster can be chosen.
        bool isNull = !GameManager.Instance.monsterManager.IsMonsterDead(index);
        bool isTargetable = ((GameManager.Instance.monsterManager.GetMonster(index) as MonsterCharacter).Targetable);
        return isTargetable && isNull;
    }

    public void MonsterTap(int index)
    {
        // In battle, a tap picks a target; on the battle-creation menu, the same tap removes that
        // monster from the lineup.
        if(MasterManager.Instance.IsInBattleMode)
        {
            // Constructs a MessageChooseMonster only for a living, targetable monster; other taps
            // are ignored.
            if (CanTargetMonster(index))
                new MessageChooseMonster(index);
        }
        else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateBattleMenu)
        {
            // Removes the monster from the manager, lays out the rest again, and drops its entry
            // from the battle screen so the two views stay in step.
            GameManager.Instance.monsterManager.RemoveMonster(index);
            GameManager.Instance.monsterManager.UpdateAllPositions(true);
            ScreenHelper.Instance.GetScreen<BattleScreen>("Panel-Battle").RemoveMonster(index);
        }
    }

    public void PlayerTap(int index)
    {
        if(MasterManager.Instance.IsInBattleMode)
        {
            // Unlike monster taps, player taps have no liveness or targetable check here.
            new MessageChoosePlayer(index);
        }
    }

    /// <summary>
    /// An empty arrivingAt means no quest arrival is reported after the fight.
    /// </summary>
    public void StartRandomEncounter(string arrivingAt = "", float targetDifficulty = 1f, float fadeDelay = 0f)
    {
        this.StartCoroutine(this.RandomEncounter(arrivingAt, targetDifficulty, fadeDelay));
    }

    private IEnumerator RandomEncounter(string arrivingAt, float targetDifficulty, float fadeDelay)
    {
        // Waits out the fade first; with a zero delay the encounter starts right away.
        if (fadeDelay > 0f)
        {
            yield return new WaitForSeconds(fadeDelay);
        }
        yield return StartCoroutine(this.RandomEncounter(arrivingAt, targetDifficulty));
    }

    /// <summary>
    /// Fills the monster manager with random monsters from the current place to match a power
    /// target, then runs a non-quest battle.
    /// </summary>
    public IEnumerator RandomEncounter(string arrivingAt, float targetDifficulty)
    {
        var mm = GameManager.Instance.monsterManager;

        // Marks the master manager unavailable for the whole encounter; both exit paths below set
        // it back.
        MasterManager.Instance.IsAvailable = false;
        mm.Reset();

        // Example: party power 100 at difficulty 1 with 3 players alive gives 100 + 100*3*0.1 =
        // 130.
        var target = GameManager.Instance.GetPartyPowerLevel() * targetDifficulty;
        target += target * GameManager.Instance.PlayersAlive() * 0.1f;

        var currentDifficulty = 0.0f;

        var place = GameManager.Instance.placeGO;
        if (place is Dungeon)
        {
            // Dungeons raise the target again using the number of living players and the dungeon's
            // modifier.
            target += target * GameManager.Instance.PlayersAlive() * ((Dungeon) place).powerlevelModifier;
        }

        // Only monsters strictly weaker than the whole target are candidates.
        var monsterList =
            new List<Character>(place.GetMonsters().FindAll(X => X.PowerLevel < target));

        // Dungeons need at least two monsters, other places one.
        int minMonsters = place is Dungeon
            ? 2
            : 1;

        if (monsterList.Count > 0)
        {
            // Keeps drawing until the summed power reaches the target and the minimum count is
            // met, but stops at the manager's true maximum monster count; draws that CanAddMonster
            // rejects add nothing.
            while ((currentDifficulty < target || mm.MonstersAlive < minMonsters) && mm.MonstersAlive < mm.TrueMaxMonsterCount)
            {
                var c = monsterList.GetRandomItem();
                if (mm.CanAddMonster(c as MonsterCharacter, false))
                {
                    mm.AddMonster(c);
                    currentDifficulty += c.PowerLevel;
                }
            }
        }
        else
        {
            // When no monster is weak enough, the weakest one the place offers is added
            // minMonsters times; this branch reads index 0, so the place needs at least one
            // monster.
            float pow = int.MaxValue;
            Character c = place.GetMonsters()[0];

            place.GetMonsters().ForEach(X => { if (X.PowerLevel < pow) { pow = X.PowerLevel; c = X; } });

            for (int i = 0; i < minMonsters; i++)
            {
                mm.AddMonster(c);
            }
        }

        mm.UpdateAllPositions(true);

        // If no monster was placed, the manager is reset and availability restored before leaving,
        // and no battle starts.
        if (mm.GetAllMonsters(true).Count < 1)
        {
            Debug.LogError("Tried to start random encounter with zero monster");
            mm.Reset();
            MasterManager.Instance.IsAvailable = true;
            yield break;
        }

        MediaLibrary.Instance.PlayBattleMusic(GameManager.Instance.GetBattleDifficulty() > _playHardMusicWhenDifficultyOver ? BattleMusic.Hard : BattleMusic.Easy);

        // Hides every monster's sprites for one second before showing them again, ahead of the
        // battle starting.
        mm.GetAllMonsters(false).ForEach(X => X.EnableSprites(false));
        yield return new WaitForSeconds(1f);
        mm.GetAllMonsters(false).ForEach(X => X.EnableSprites(true));

        yield return StartCoroutine(Instance.BattleMode(false));

        // The arrival is reported only after the battle coroutine has finished, win or lose.
        if (GameManager.Instance.CurrentQuest != null && arrivingAt.Length > 0)
        {
            GameManager.Instance.CurrentQuest.ArrivingAt(arrivingAt);
        }

        MasterManager.Instance.IsAvailable = true;
    }

    /// <summary>
    /// Clears the flag that ShowBattleChat polls, which lets that coroutine return.
    /// </summary>
    public IEnumerator ChatEnded()
    {
        this._inChat = false;
        yield break;
    }

    public IEnumerator InitTerrainEffects()
    {
        var gm = GameManager.Instance;

        // Terrain effects are barred during cut scenes, on a first visit and in quest battles.
        var canDoTerrainEffects = !gm.IsInCutScene && !gm.FirstVisit && !this.currentBattleIsQuestBattle;
        // Random.Range with ints leaves out the maximum, so the roll is 0 to 99 and 51 of the 100
        // values pass: about a 51% chance.
        var applyTerrainEffects = canDoTerrainEffects && Random.Range(0, 100) <= 50;

        this._useTerrainEffects = this._forceTerrainEffectsOn
            ? true
            : applyTerrainEffects;


        // The flag set here also gates InflictRandomCondition, LimitAttackRange and every
        // non-forced effect for the rest of the battle.
        if (this._useTerrainEffects)
        {
            foreach (var effect in gm.placeGO.TerrainEffects)
            {
                // Each effect takes at least 1.5 seconds: if applying it took 0.4 s, the loop
                // waits the other 1.1 s.
                var remainder = 1.5f;
                var startTime = Time.time;

                var temphud = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>();
                // The effect is shown on the HUD before it is applied.
                temphud.terrainEffectHud.AddEffect(effect);

                yield return StartCoroutine(this.ApplyTerrainEffect(effect));

                remainder -= Time.time - startTime;

                if (remainder > 0)
                {
                    yield return new WaitForSeconds(remainder);
                }
            }
        }
        else
        {
            Debug.Log("Terrain Effects Avoided");
            yield return null;
        }
    }

    /// <summary>
    /// Only waits half a second.
    /// </summary>
    private IEnumerator CreateTerrainEffect()
    {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// True only when terrain effects are on for this battle and at least one effect of the place
    /// has inflictRandomCondition set; a place without effects gives false.
    /// </summary>
    public bool InflictRandomCondition
    {
        get
        {
            if (GameManager.Instance.placeGO.TerrainEffects.Count == 0)
                return false;

            var canApply = false;
            foreach (var c in GameManager.Instance.placeGO.TerrainEffects)
            {
                if (c.inflictRandomCondition && _useTerrainEffects)
                {
                    canApply = true;
                    break;
                }
            }
            return canApply;
        }
    }

    /// <summary>
    /// Works like InflictRandomCondition, but checks the limitAttackRange flag.
    /// </summary>
    public bool LimitAttackRange
    {
        get
        {
            if (GameManager.Instance.placeGO.TerrainEffects.Count == 0)
                return false;

            var canApply = false;
            foreach (var c in GameManager.Instance.placeGO.TerrainEffects)
            {
                if (c.limitAttackRange && _useTerrainEffects)
                {
                    canApply = true;
                    break;
                }
            }
            return canApply;
        }
    }

    /// <summary>
    /// Called when a round ends; replays only effects marked everyRound, one after another, and
    /// does nothing when terrain effects are off.
    /// </summary>
    public IEnumerator ApplyAllTerrainEffects()
    {
        if (!_useTerrainEffects)
            yield break;

        foreach (var effect in GameManager.Instance.placeGO.TerrainEffects)
        {
            if (effect.everyRound)
            {
                yield return StartCoroutine(this.ApplyTerrainEffect(effect));
            }
        }
    }

    public IEnumerator ApplyTerrainEffect(TerrainEffect effect)
    {
        // The non-forced path, so nothing plays unless this battle uses terrain effects.
        yield return StartCoroutine(ApplyTerrainEffect(effect, false));
    }

    // Plays a terrain effect in this battle; forced, it plays even when the battle goes without
    // terrain effects (the scripted battles).
    public IEnumerator ApplyTerrainEffect(TerrainEffect effect, bool forced)
    {
        // A null effect never plays, even when forced.
        if (effect == null || (!forced && !_useTerrainEffects))
        {
            yield break;
        }
        yield return StartCoroutine(effect.Play(this));
    }

    /// <summary>
    /// Hands the chat to ChatManager and polls every 0.1 s until ChatEnded clears _inChat;
    /// inBattleChat stays true for that whole time.
    /// </summary>
    public IEnumerator ShowBattleChat(List<Chat> chat)
    {
        MasterManager.Instance.inBattleChat = true;
        ChatManager.Instance.AddChat(chat, this.gameObject);
        this._inChat = true;
        while (this._inChat)
        {
            yield return new WaitForSeconds(0.1f);
        }
        MasterManager.Instance.inBattleChat = false;
    }

    /// <summary>
    /// Compares the monsters' summed current HP with their summed starting HP.
    /// </summary>
    private bool ShouldShowBattleChat(float chatTriggerPercentage, float monsterMaxHP)
    {
        int monsterHP = 0;
        foreach (Character c in GameManager.Instance.monsterManager.GetAllMonsters(false))
        {
            monsterHP += c.hp;
        }

        // The float divisor makes this a float division: 180 of 400 HP gives 0.45, which passes
        // the 0.5 check but not the 0.25 one.
        float monsterPercent = monsterHP / monsterMaxHP;
        if (monsterPercent <= chatTriggerPercentage)
        {
            return true;
        }
        return false;
    }

    private bool IsInQuestBattle(Quest quest)
    {
        if (quest == null)
        {
            return false;
        }

        // All three checks must hold: the place name matches the quest's location, the quest lists
        // battle monsters, and some current monster has the same CharacterName(1) as the first of
        // them.
        var questLocationMatch  = GameManager.Instance.Place == quest.where.name;
        var questHasBattle = quest.battle.Count > 0;
        var questMonsterMatch = questHasBattle && (GameManager.Instance.monsterManager.GetAllMonsters(false).Find(X => X.CharacterName(1) == quest.battle[0].CharacterName(1)) != null);

        if (questLocationMatch && questHasBattle && questMonsterMatch)
        {
            return true;
        }
        return false;
    }

    private bool IsInBossBattle(Quest quest, List<Character> monsters)
    {
        // Any one of a boss-class monster, a monster flagged isKopp2Boss, the quest's boss leading
        // the lineup, or a dungeon boss room makes the battle a boss battle.
        bool hasBossMonster = monsters.Exists(X => X.characterClass.isBoss || (X as MonsterCharacter).isKopp2Boss);
        bool isQuestBoss = quest != null && quest.HasBossBattle && monsters[0].CharacterName(1) == quest.BossMonster.CharacterName(1);
        bool isDungeonBossRoom = GameManager.Instance.placeGO.IsDungeonBossRoom;

        return hasBossMonster || isQuestBoss || isDungeonBossRoom;
    }

    /// <summary>
    /// Adds one kill's experience, gold, quest progress and drops to the tallies; the party gets
    /// nothing until BattleMode's win branch.
    /// </summary>
    public void MonsterKilled(MonsterCharacter m)
    {
        float monsterExp = 0f;
        float monsterGold = 0f;
        int monsterItemGold = 0;


        _monsterLevelAvg += m.Level;
        // Penalty steps for monsters well below the party: party average 10 and monster level 5
        // give round(3*0.6) = 2; it never goes below 0.
        int lvlDifference = Mathf.Max(Mathf.RoundToInt((GameManager.Instance.levelAvg - m.Level - 2) * 0.6f), 0);

        // base gain
        monsterExp += 30 + ((m.Level - 1) * 45);
        // Each step removes 10%, with a floor of 1: level 5 gives 210 base, minus 42, so 168.
        monsterExp = Mathf.Max(monsterExp - (monsterExp * lvlDifference * 0.1f), 1);

        // Half the monster's level rounded up, minus the penalty, never negative: level 5 with
        // penalty 2 gives ceil(0.5) = 1.
        monsterGold += Mathf.Max(Mathf.CeilToInt(m.Level * 0.5f - lvlDifference), 0);
        if (m.isElite || m.isKopp2Boss)
        {
            monsterExp *= 2.0f;
            monsterGold *= 2.0f;
            // Elite and isKopp2Boss monsters give double exp and gold, plus a 20% chance of a gold
            // pouch worth between half and twice their level.
            if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.2f)
            {
                // Monster gold pouch
                monsterItemGold += UnityEngine.Random.Range(m.Level / 2, m.Level * 2);
                monsterGold += monsterItemGold;
            }
        }

        Quest currentQuest = GameManager.Instance.CurrentQuest;
        // At a started quest's destination, quest rules replace the normal random item drop.
        if (currentQuest != null && currentQuest.IsAtDestination == true &&
            currentQuest.questState == QuestState.Started)
        {
            // Names are compared case-insensitively; a match raises this kill's exp and gold by
            // the quest's increase factors and counts a quest kill.
            if (currentQuest.hasMonster && currentQuest.monster != null &&
                currentQuest.monster.name.ToLower() == m.name.ToLower())
            {
                monsterExp = monsterExp * (1 + currentQuest.increaseExperience);
                monsterGold = monsterGold * (1 + currentQuest.increaseGold);
                //increment count of quest monsters killed
                _questKills += 1;
            }
            if (currentQuest.questType == QuestType.Collect &&
                currentQuest.monstersThatDrop.Contains(m.name))
            {
                //does this monster drop a quest item?
                if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.7f || GameManager.Instance.placeGO is Dungeon) //guarantee item drop if in a dungeon
                {
                    _questItemDrops += 1;
                }
            }
        }
        else
        {
            //does this monster drop any items?
            if (m.ItemDrops != null && m.ItemDrops.Count > 0 && UnityEngine.Random.Range(0.0f, 1.0f) < 0.2f)
            {
                this.itemsDropped.Add(m.ItemDrops.GetRandomItem());
            }
        }

        // Only experience is scaled by the balance multiplier; gold goes in as computed.
        _battleExpGained += monsterExp * _expBalanceMultiplier;
        _battleGoldGained += monsterGold;
    }
		
    public void UpdateMonsterSlotDepths (bool inBattle)
    {
        _monsterSlots.depth = inBattle ? _monsterSlotsDepthBattle : _monsterSlotsDepthDefault;
    }

    /// <summary>
    /// Replaces a monster in place: its position is read first, because the index is no longer
    /// available once it is removed.
    /// </summary>
    public IEnumerator ShapeChange(Character target, Character newmonster)
    {
        int index = target.Position;
        yield return StartCoroutine((target as MonsterCharacter).Blink());
        GameManager.Instance.monsterManager.RemoveMonster(index);
        GameManager.Instance.monsterManager.UpdateAllPositions(false);
        // Waits a frame between removal and adding the new shape.
        yield return new WaitForEndOfFrame();
        GameManager.Instance.monsterManager.AddMonsterChapeChangeBattle(newmonster, index);
        // Initiative gets the manager's newly added monster so the turn order points at the new
        // shape rather than the removed one.
        this.Initiative.ReplaceCharacter(GameManager.Instance.monsterManager.LastAddedMonster);
        var hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.InitMonsterHUDs();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Stops cover and ends turns for every player, deactivates all buffs and conditions, then
    /// clears the condition, indicator and terrain HUDs.
    /// </summary>
    public void ClearCharHudAndStates()
    {
        foreach (Character p in GameManager.Instance.players.Values)
        {
            p.StopCover();
            p.myTurn = false;

            // Loops over copies so the enumeration stays valid even if Deactivate changes p.buffs
            // or p.conditions.
            List<Buff> currentbuffs = new List<Buff>(p.buffs);
            foreach (Buff eachBuff in currentbuffs)
            {
                eachBuff.Deactivate();
            }

            List<Condition> currentConditions = new List<Condition>(p.conditions);
            foreach (Condition eachCondition in currentConditions)
            {
                eachCondition.Deactivate();
            }

        }
        HUD h = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        h.ClearConditions();
        h.UpdatePlayerIndicators();
        h.terrainEffectHud.ClearAndHide();
    }

    /// <summary>
    /// A reduced battle loop: boss music, no initiative roll, no shape changes, no chats, and no
    /// rewards or defeat handling.
    /// </summary>
    public IEnumerator IntroBattle()
    {
        MasterManager.Instance.runFromBattle = false;

        foreach (Character p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark = false;
        }

        MediaLibrary.Instance.PlayMusic("music-battle-boss");

        this.Initiative.Reset();
        // Monsters go into Initiative before players here, the reverse of BattleMode; there is no
        // roll afterwards.
        this.Initiative.AddCharacters(GameManager.Instance.monsterManager.GetAllMonsters(false));
        this.Initiative.AddCharacters(GameManager.Instance.players.Values);
        GameManager.Instance.monsterManager.UpdateDepths();

        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);

        yield return StartCoroutine(this.InitTerrainEffects());

        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitHUDs());

        while (GameManager.Instance.monsterManager.MonstersAlive > 0 &&
               GameManager.Instance.PlayersAlive() > 0 && !MasterManager.Instance.runFromBattle)
        {
            // Leaving battle mode from outside ends the coroutine at once and skips the clean-up
            // below.
            if (!MasterManager.Instance.IsInBattleMode)
            {
                yield break;
            }

            UICamera.selectedObject = null;

            this.Initiative.NextTurn();

            if (this.Initiative.roundOver)
            {
                yield return StartCoroutine(this.ApplyAllTerrainEffects());
            }

            yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);

            // The character next in line prepares its action before the current character's turn
            // plays.
            this.Initiative.NextCharWithTurn.PrepareAction();

            yield return StartCoroutine(this.Initiative.CharWithTurn.PlayCharacterTurn());

            GameManager.Instance.monsterManager.ResizeColliders();

            yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);
        }

        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").HideBattleHUD();

        foreach (var p in GameManager.Instance.players.Values)
        {
            var player = (PlayerCharacter) p;
            player.ClearSummonedMinions();
            // A death mark still set when the fight ends kills that player outright.
            if (player.HasDeathMark)
            {
                player.isDead = true;
                player.hpTarget = 0;
                player.HasDeathMark = false;
            }
        }
    }

    /// <summary>
    /// Runs a full battle on the monsters already in the manager; isQuestBattle disables terrain
    /// effects and changes music, prizes and secret-encounter handling after the fight.
    /// </summary>
    public IEnumerator BattleMode(bool isQuestBattle)
    {
        this.UpdateMonsterSlotDepths(true);
        GameManager.Instance.monsterManager.UpdateDepths();

        // Clears every per-battle tally that MonsterKilled and the reward step use.
        this.itemsDropped = new List<Item>();
        this._battleGoldGained = 0f;
        _battleExpGained = 0f;
        _monsterLevelAvg = 0;
        _questItemDrops = 0;
        _questKills = 0;

        currentBattleIsQuestBattle = isQuestBattle;

        MasterManager.Instance.runFromBattle = false;

        Quest currentQuest = GameManager.Instance.CurrentQuest;

        foreach (Character p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark = false;
        }

        // Taken once at the start; this list is used later for the boss check, the level average
        // and the group and variation bonuses.
        var monsters = GameManager.Instance.monsterManager.GetAllMonsters(false);

        bool isBoss = IsInBossBattle(currentQuest, monsters);
        bool questHasBattleHalfDialog = false;
        bool questHasBattleQuarterDialog = false;

        // The starting HP total that ShouldShowBattleChat measures the half and quarter thresholds
        // against.
        int monsterMaxHP = 0;
        foreach (Character c in monsters)
        {
            monsterMaxHP += c.maxHP;
        }

        // The half and quarter HP chats are only armed in a battle that matches the current quest.
        if (IsInQuestBattle(currentQuest))
        {
            if (currentQuest.chatBattleHalfHP.Count > 0)
            {
                questHasBattleHalfDialog = true;
            }
            if (currentQuest.chatBattleQuarterHP.Count > 0)
            {
                questHasBattleQuarterDialog = true;
            }
        }

        if (isBoss)
        {
            MediaLibrary.Instance.PlayBattleMusic(BattleMusic.Boss);
        }
        else
        {
            var difficulty = GameManager.Instance.GetBattleDifficulty();
            MediaLibrary.Instance.PlayBattleMusic(difficulty > _playHardMusicWhenDifficultyOver ? BattleMusic.Hard : BattleMusic.Easy);
        }

        this.Initiative.Reset();
        // Players are added before monsters, so turning on Cheats.PlayersAlwaysGoFirst skips the
        // roll and players keep the first turns.
        this.Initiative.AddCharacters(GameManager.Instance.players.Values);
		this.Initiative.AddCharacters(GameManager.Instance.monsterManager.GetAllMonsters(false));
		if (!Cheats.PlayersAlwaysGoFirst)
		{
			this.RollInitiative();
		}

        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);

        yield return StartCoroutine(this.InitTerrainEffects());

        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");

        yield return new WaitForEndOfFrame();

        hud.UpdateHUD();
        yield return StartCoroutine(hud.InitHUDs());

        while (GameManager.Instance.monsterManager.MonstersAlive > 0 &&
               GameManager.Instance.PlayersAlive() > 0 && !MasterManager.Instance.runFromBattle)
        {
            // If something else leaves battle mode, the coroutine ends here and none of the
            // results or clean-up below run.
            if (MasterManager.Instance.IsInBattleMode)
            {
                UICamera.selectedObject = null;

                this.Initiative.NextTurn();

                // Round-based terrain effects play before the first turn of each new round.
                if (this.Initiative.roundOver)
                {
                    yield return StartCoroutine(this.ApplyAllTerrainEffects());
                }

                yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);

                // A monster with shapes turns into a random one of them before each of its turns.
                if (this.Initiative.CharWithTurn is MonsterCharacter &&
                    (this.Initiative.CharWithTurn as MonsterCharacter).shapes.Count > 0)
                {
                    yield return StartCoroutine(ShapeChange(this.Initiative.CharWithTurn,
						(this.Initiative.CharWithTurn as MonsterCharacter).shapes.GetRandomItem()));
                }

                this.Initiative.NextCharWithTurn.PrepareAction();

                yield return StartCoroutine(this.Initiative.CharWithTurn.PlayCharacterTurn());

                GameManager.Instance.monsterManager.ResizeColliders();

                yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);

                // Each chat is one-shot: its flag clears after it plays, so later turns below the
                // threshold do not repeat it.
                if (questHasBattleHalfDialog && this.ShouldShowBattleChat(0.5f, monsterMaxHP))
                {
                    yield return StartCoroutine(this.ShowBattleChat(GameManager.Instance.CurrentQuest.chatBattleHalfHP));
                    questHasBattleHalfDialog = false;
                }

                if (questHasBattleQuarterDialog && this.ShouldShowBattleChat(0.25f, monsterMaxHP))
                {
                    yield return StartCoroutine(this.ShowBattleChat(GameManager.Instance.CurrentQuest.chatBattleQuarterHP));
                    questHasBattleQuarterDialog = false;
                }
            }
            else
            {
                yield break;
            }
        }
	    hud.UpdateHUD();

        foreach (var p in GameManager.Instance.players.Values)
        {
            var player = (PlayerCharacter) p;
            player.ClearSummonedMinions();
            // A remaining death mark kills that player outright; only players still alive
            // afterwards get the after-battle HP and mana recovery.
            if (player.HasDeathMark)
            {
                player.isDead = true;
                player.hpTarget = 0;
                player.HasDeathMark = false;
            }
            if (!player.isDead)
            {
                player.Heal(player.HpRecoveryAfterBattle);
                player.RecoverMana(player.MpRecoveryAfterBattle);
            }
        }

        // Running away gives no rewards; once the popup is closed, a quest battle inside a secret
        // encounter is marked failed.
        if (MasterManager.Instance.runFromBattle)
        {
            this.WonLastFight = false;
            this.ClearCharHudAndStates();

            var popup = PopupAlert.Show(new Popup.AlertOptions()
                .Title(Language.Get("BattleManager_RanFromBattle_Title", "Interface"))
                .Message(Language.Get("BattleManager_RanFromBattle", "Interface")));

            yield return StartCoroutine(popup.Result.Wait);

            ScreenHelper.Instance.Trigger(PanelStates.Background);
            if (MasterManager.Instance.inSecretEncounter && isQuestBattle)
            {
                // Encounters that can fail lose just the current sub-encounter; the others fail as
                // a whole.
                if (GameManager.Instance.currentSecretEncounter.CanFail)
                {
                    GameManager.Instance.currentSecretEncounter.subEncounters[
                        GameManager.Instance.currentSecretEncounter.subIndex].encounterState =
                        SubEncounterState.Failed;
                }
                else
                {
                    GameManager.Instance.currentSecretEncounter.questState = SecretEncounterState.Failed;
                }
            }
        }
        else
        {
            // Someone still alive with no run means a win.
            if (GameManager.Instance.PlayersAlive() > 0)
            {
                this.WonLastFight = true;
                this.ClearCharHudAndStates();
                yield return new WaitForSeconds(2f);

                // Quest Battles with Kills
                if (_questKills > 0)
                {
                    GameManager.Instance.CurrentQuest.CurrentHowMany += _questKills;
                }

                //quest battle monster drop item
                if (_questItemDrops > 0)
                {
                    Item item = GameManager.Instance.CurrentQuest.item;

                    for (int i = 0; i < _questItemDrops; i++)
                    {
                        this.itemsDropped.Add(item);
                    }
                }

                if (isQuestBattle)
                {
                    if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Battle && GameManager.Instance.CurrentQuest.followUp != null &&
                        GameManager.Instance.CurrentQuest.prizeItem != null)
                    {
                        for (int i = 0; i < GameManager.Instance.CurrentQuest.prizeItemCount; i++)
                        {
                            this.itemsDropped.Add(GameManager.Instance.CurrentQuest.prizeItem);
                        }
                    }

                    if (MasterManager.Instance.inSecretEncounter && GameManager.Instance.currentSecretEncounter != null &&
                        GameManager.Instance.currentSecretEncounter.currentSubEncounter != null)
                    {
                        var prizeItem = GameLibrary.Instance.GetItem(GameManager.Instance.currentSecretEncounter.currentSubEncounter.prizeItem, true);
                        if (prizeItem != null)
                        {
                            for (int i = 0; i < GameManager.Instance.currentSecretEncounter.currentSubEncounter.amount; i++)
                            {
                                this.itemsDropped.Add(prizeItem);
                            }
                        }
                    }
                }

                int totalExp = Mathf.FloorToInt(this._battleExpGained);
                // Turns the summed kill levels into an average using the battle's starting monster
                // count.
                this._monsterLevelAvg = this._monsterLevelAvg / monsters.Count;

                if (isBoss)
                {
                    // The boss doubling is applied after the exp is floored, so 153.6 becomes 153
                    // and then 306.
                    this._battleGoldGained *= 2f;
                    totalExp *= 2;
                    StatsCenter.WonBossFight();
                }

                //calculate group bonuses
                List<VictoryScreen.Bonus> experienceBonuses = new List<VictoryScreen.Bonus>();
                List<VictoryScreen.Bonus> goldBonuses = new List<VictoryScreen.Bonus>();

                // Each monster past the first adds 10%: 300 exp with 4 monsters gives
                // floor(300*0.3) = 90 group exp.
                int groupxp = Mathf.FloorToInt(totalExp * ((monsters.Count - 1) * 0.1f));
                experienceBonuses.Add(new VictoryScreen.Bonus("Victory_GroupBonus", groupxp));
                // Gold gets the same 10% per extra monster plus half the monster count rounded: 20
                // gold with 4 monsters gives 26 + 2 = 28, then GoldPct scales it.
                this._battleGoldGained = this._battleGoldGained * (1 + ((monsters.Count - 1) * 0.1f));
                this._battleGoldGained += Mathf.RoundToInt(monsters.Count / 2f);

                this._battleGoldGained = Mathf.RoundToInt(this._battleGoldGained * Helper.GoldPct);

                //variation
                monsters.RemoveAll(X => X == null);
                // Counts distinct CharacterName(1) values: four monsters of two kinds give 300*0.1
                // = 30 bonus exp.
                int Variation = monsters.Select(m => m.CharacterName(1)).Distinct().Count();
                int variationXP = Mathf.FloorToInt(totalExp * ((Variation - 1) * 0.1f));
                experienceBonuses.Add(new VictoryScreen.Bonus("Victory_VariationBonus", variationXP));

                //passive bonus
                int passiveBonusXP = Mathf.FloorToInt(totalExp * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus, false));
                experienceBonuses.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", passiveBonusXP));

                int goldFromItems;
                Helper.CalculateCharacterGoldBonuses(this._battleGoldGained, out goldFromItems);
                goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", goldFromItems));

                // The gold actually paid includes the item bonus, while the victory screen shows
                // the base amount and lists that bonus separately.
                var goldPrize = Mathf.FloorToInt(this._battleGoldGained + goldFromItems);

                //should be one or the other
                if (this.itemsDropped.Count == 0)
                {
                    var levelBonus = this._monsterLevelAvg + GameManager.Instance.GetBetterItemDropBonus();
                    var itemDrop = Random.Range(0f, 1f);

                    // && binds tighter than ||, so a boss gives equipment below 0.5, whatever the
                    // count. With 3 monsters and no boss, rolls below 0.15 give equipment, below
                    // 0.3 a trinket, below 0.6 a usable item, and higher rolls nothing.
                    if (itemDrop < 0.05f * monsters.Count || itemDrop < 0.5f && isBoss)
                    {
                        var currentItem = GameManager.Instance.GetRandomRewardItem(DropType.Equipment, levelBonus, false);
                        if (currentItem)
                        {
                            this.itemsDropped.Add(currentItem);
                        }
                    }
                    else if (itemDrop < 0.1f * monsters.Count || isBoss)
                    {
                        var currentItem = GameManager.Instance.GetRandomRewardItem(DropType.Trinket, levelBonus, false);
                        if (currentItem)
                        {
                            this.itemsDropped.Add(currentItem);
                        }
                    }
                    else if (itemDrop < 0.2f * monsters.Count)
                    {
                        var currentItem = GameManager.Instance.GetRandomRewardItem(DropType.Usable, levelBonus, false);
                        if (currentItem)
                        {
                            this.itemsDropped.Add(currentItem);
                        }
                    }
                }

                yield return StartCoroutine(VictoryScreen.ShowAsync(totalExp, experienceBonuses,
                Mathf.FloorToInt(this._battleGoldGained), goldBonuses, this.itemsDropped, VictoryType.Battle,
                    isBoss ? VictoryJingle.Boss : VictoryJingle.Normal));
                Debug.Log(ScreenHelper.Instance.CurrentPanelState);

                foreach (Item drop in this.itemsDropped)
                {
                    // Items are added to the inventory only after the victory screen coroutine has
                    // returned.
                    GameManager.Instance.AddItemToInventory(drop, 1);
                    StatsCenter.PartyGainedNewItem(drop, 1);
                }

                // Distributes the exp with every bonus included, and the gold prize with its item
                // bonus.
                GameManager.Instance.DistributeExp(totalExp + groupxp + variationXP + passiveBonusXP);
                GameManager.Instance.GainGold(goldPrize, false);

                ChatManager.Instance.RandomChat(ChatCategory.BattleEnded, 0.2f);
                if (MasterManager.Instance.inSecretEncounter)
                {
                    GameManager.Instance.currentSecretEncounter.subEncounters[
                            GameManager.Instance.currentSecretEncounter.subIndex].encounterState =
                        SubEncounterState.Success;
                }
            }
            else
            {
                this.WonLastFight = false;
                this.ClearCharHudAndStates();
                if (GameManager.Instance.CurrentQuest != null)
                {
                    GameManager.Instance.CurrentQuest.numPartyDeaths++;
                }
                yield return new WaitForSeconds(1.0f);

                MediaLibrary.Instance.PlayMusic(
                    isQuestBattle ? "music-fail-quest" : "music-fail-battle", false, true);

                // Game over only when nobody is alive and resurrecting can't be paid for;
                // otherwise the defeat panel shows.
                if (GameManager.Instance.PlayersAlive() == 0 && !GameManager.Instance.HaveEnoughGoldToResurect())
                {
                    ScreenHelper.Instance.Trigger(PanelStates.GameOver);
                }
                else
                {
                    ScreenHelper.Instance.Trigger(PanelStates.Defeat);
                }

                // Waits frame by frame until the player leaves the defeat or game-over panel.
                while (ScreenHelper.Instance.CurrentPanelState == PanelStates.Defeat ||
                       ScreenHelper.Instance.CurrentPanelState == PanelStates.GameOver)
                {
                    yield return 1;
                }

                // A defeat fails the current secret encounter even when this was not a quest
                // battle, unlike the run-away branch.
                if (GameManager.Instance.currentSecretEncounter != null)
                {
                    if (GameManager.Instance.currentSecretEncounter.CanFail)
                    {
                        GameManager.Instance.currentSecretEncounter.subEncounters[
                            GameManager.Instance.currentSecretEncounter.subIndex].encounterState =
                            SubEncounterState.Failed;
                    }
                    else
                    {
                        GameManager.Instance.currentSecretEncounter.questState = SecretEncounterState.Failed;
                    }
                }
            }
        }
        // The steps below run after a win, a loss or a run alike, though not when the loop left
        // battle mode early.
        StatsCenter.BattleOver();
        MediaLibrary.Instance.PlayMusicFromPlace(true);

        // Post Game

        GameManager.Instance.IncreaseCampaignDuration(1);

        // Clears the monsters only now, because everything above still reads them.
        GameManager.Instance.monsterManager.Reset();

        // Some players dead after the fight gives a 0.2-weighted chance of a tired remark.
        if (GameManager.Instance.players.Count > GameManager.Instance.PlayersAlive())
        {
            ChatManager.Instance.RandomChat(ChatCategory.TooTired, 0.2f);
        }

        // Characters are saved before EndBattle returns the screen to the background panel.
        SaveManager.Instance.SaveCharacters();
        this.EndBattle();
        hud.UpdateHUD();
    }
}
