/*
 * Builds and drives the on-screen party and enemy status panels. Start creates one terrain-effect
 * panel, five player panels and seven monster panels under this object. It then subscribes to
 * character, party and background events, so each change is routed through GetHUD to the panel
 * indexed by the character's Position. UpdateHUD is the central refresh: in battle it raises the
 * panel depth and lays panels out from the initiative order, and otherwise it lowers the depth and
 * hides monster panels, initiative numbers and the terrain panel. Both paths then refresh every
 * player panel. Monster panels are placed by InitSpeficicMonsterHUD, and any panel not claimed by
 * the current initiative list is hidden afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HUD : MonoBehaviour
{

    public GameObject terrainEffectHudPrefab;

    public GameObject monsterHudPrefab;

    public GameObject playerHudPrefab;

    /// <summary>
    /// Indexed by the integer value of a monster's enemySize in UpdateBattleHUDs. Each entry is the
    /// width given to that monster's background and health bar, so there must be one entry per size
    /// value.
    /// </summary>
    public List<int> healthBarWidths;

    [HideInInspector]
    public TerrainEffectHud terrainEffectHud;

    private UIPanel _panel;

    /// <summary>
    /// Bounds for the y of a back-row monster panel in InitSpeficicMonsterHUD. A front-row panel is
    /// clamped to the range 0 to _monsterHudMaxYFrontrow instead.
    /// </summary>
    [SerializeField]
    private int _monsterHudMaxYBackrow = 140;

    [SerializeField]
    private int _monsterHudMinYBackRow = 120;

    [SerializeField]
    private int _monsterHudMaxYFrontrow = 100;

    /// <summary>
    /// Panel depth outside battle; UpdateHUD switches to _battleDepth while battle mode is on.
    /// </summary>
    [SerializeField]
    private int _baseDepth = 57;

    [SerializeField]
    private int _battleDepth = 60;

    /// <summary>
    /// Slot i holds the panel for the monster whose Position is i. Start fills exactly seven, so
    /// positions 0 to 6 are the only ones with a panel.
    /// </summary>
    private List<MonsterHUD> monsterHUDs = new List<MonsterHUD>(7);

    /// <summary>
    /// Slot i holds the panel for the party member in chair i. Start fills exactly five.
    /// </summary>
    private List<PlayerHUD> playerHUDs = new List<PlayerHUD>(5);

    // Use this for initialization
    private void Start()
    {
        // Cached here, and UpdateHUD returns at once while it is still null, so an OnEnable call
        // that comes before Start does nothing.
        _panel = GetComponent<UIPanel>();

        var terrainEffectHudGO = Instantiate(terrainEffectHudPrefab) as GameObject;
        terrainEffectHud = terrainEffectHudGO.GetComponent<TerrainEffectHud>();
        terrainEffectHud.transform.parent = transform;
        terrainEffectHud.transform.localScale = Vector3.one;
        terrainEffectHud.name = terrainEffectHudPrefab.name;
        terrainEffectHud.gameObject.SetActive(false);

        for (int i = 0; i < 5; i++)
        {
            GameObject playerHUD = Instantiate(playerHudPrefab) as GameObject;
            playerHUD.transform.SetParentKeepingLocalScale(transform);
            // Each player panel sits at its chair's x with a fixed y of -70, so
            // GameManager.Instance.Chairs must hold at least five entries when Start runs.
            playerHUD.transform.localPosition = new Vector3(GameManager.Instance.Chairs[i].localPosition.x, -70);
            var hud = playerHUD.GetComponent<PlayerHUD>();
            hud.EnableInitiativeHighlight(false);
            // A number of -1 with the player flag set is the value used by HidePlayerInitiatives
            // and HideInitiative to clear a player's initiative number.
            hud.UpdateInitiativeNumber(-1, true, false);
            playerHUDs.Add(hud);

            // Starting the highlight bars at the real bars' values means no difference is shown
            // until the first change.
            hud.healthHighlight.value = hud.health.value;
            hud.xpSliderHighlight.value = hud.xpSlider.value;

            // A chair without a party member yields null and keeps the prefab's level text.
            var player = !GameManager.Instance.players.ContainsKey(i) ? null : GameManager.Instance.players[i];

            if (player != null)
            {
                hud.levelText.text = Language.GetWithParams("Character_Level_Short", "Interface", player.Level);
            }

            // Special case, we do not want them visible at game start, we want an animation playing instead when first entering combat
            NGUITools.SetActive(hud.xpSlider.gameObject, false);
            NGUITools.SetActive(hud.xpSliderHighlight.gameObject, false);
        }

        for (int i = 0; i < 7; i++)
        {
            GameObject monsterHUD = Instantiate(monsterHudPrefab) as GameObject;
            monsterHUD.transform.SetParentKeepingLocalScale(transform);
            monsterHUD.gameObject.SetActive(false);
            monsterHUDs.Add(monsterHUD.GetComponent<MonsterHUD>());
        }

        // From here on, every stat change on a character is pushed to its panel. A death-state
        // change goes straight to the indicator logic so the dead animation can toggle.
        Character.HPChanged += UpdateHP;
        Character.MPChanged += UpdateMP;
        Character.XPChanged += UpdateXPBar;
        Character.LevelChanged += UpdateLevel;
        Character.ConditionsChanged += UpdateConditions;
        Character.DeathStateChanged += this.UpdateSpecificPlayerIndicators;
        GameManager.PartyChanged += this.UpdateHUD;
        // A background change reaches the string overload of UpdateHUD, which ignores the new
        // background name.
        DrawBackground.BackgroundChanged += this.UpdateHUD;

        // Highlights are cleared before the first refresh so no energy-cost preview shows at
        // start.
        HideEnergyCostIndicators();
        UpdateHUD();
    }

    private void OnEnable()
    {
        // Refreshes on every activation. Before Start has run, _panel is null and the call returns
        // at once.
        UpdateHUD();
    }

    public void UpdateEnergyCostIndicator(PlayerCharacter player, int manaCost)
    {
        // The player's Position selects the panel directly, so it must lie in 0 to 4, the range of
        // panels built in Start.
        playerHUDs[player.Position].UpdateEnergyUsageIndicator(player, manaCost);
    }

    public void HideEnergyCostIndicators()
    {
        foreach (var playerHUD in playerHUDs)
        {
            playerHUD.EnableHighlights(false);
        }
    }

    /// <summary>
    /// Updates player indicators such as level up etc.
    /// </summary>
    public void UpdatePlayerIndicators()
    {
        var players = GameManager.Instance.players;
        foreach (var player in players)
        {
            UpdateSpecificPlayerIndicators(player.Value);
        }
    }

    public void UpdateSpecificPlayerIndicators(Character player)
    {
        // Monsters raise the same death event but have no dead or level-up indicator here.
        if (player is MonsterCharacter)
        {
            return;
        }

        var position = player.Position;
        if (position < 0 || position >= playerHUDs.Count)
        {
            return;
        }

        var playerHUD = playerHUDs[position];
        if (playerHUD == null)
        {
            return;
        }

        // A change in death state takes priority: the dead animation is toggled and the level-up
        // check is skipped for this call. It runs on a later call once the states match.
        if (playerHUD.dead.activeSelf != player.isDead)
        {
            playerHUD.EnableDeadAnimation(player.isDead);
            return;
        }

        // Level-up shows only outside battle and cutscenes, above level 1, with unspent skill
        // points and at least one skill below max level. For example, level 3 with 2 points but
        // every skill maxed gives false.
        var shouldLevelUp = !MasterManager.Instance.IsInBattleMode && !GameManager.Instance.IsInCutScene &&
        player.Level > 1 && player.availableSkillPoints > 0 && player.skills.Find(X => !X.IsMaxLevel) != null;

        playerHUD.EnableLevelUpAnimation(shouldLevelUp);
    }

    private void DisablePlayerDeadAnimations()
    {
        foreach (var playerHUD in playerHUDs)
        {
            playerHUD.EnableDeadAnimation(false);
        }
    }

    /// <summary>
    /// Punches the player HUDs. Useful when events obstruct visibility of the player HUDs and you want to pull the players focus.
    /// </summary>
    public void PunchPlayerHud()
    {
        foreach (var playerHUD in playerHUDs)
        {
            playerHUD.transform.localScale = Vector3.one;
            // Scale is reset to 1 first so repeated punches don't build on each other. The punch
            // amplitude is 0.2 of that scale and lasts 0.6 seconds.
            iTween.PunchScale(playerHUD.gameObject, playerHUD.transform.localScale * 0.2f, 0.6f);
        }
    }

    public void SetDepth(int depth)
    {
        // The next UpdateHUD overwrites this with the base or battle depth.
        _panel.depth = depth;
    }

    /// <summary>
    /// Matches the background event's signature so UpdateHUD can be subscribed to it.
    /// </summary>
    private void UpdateHUD(string newBg)
    {
        UpdateHUD();
    }

    /// <summary>
    /// Whether or not a HUD is active or not.
    /// </summary>
    /// <param name="character">The monster or player to retrieve the HUD from.</param>
    /// <returns>Whether or not the HUD of the character is active.</returns>
    # region HUD Updating
    public bool IsHudActive(Character character)
    {
        // Position indexes the player list for players and the monster list for every other
        // character. A Position at or past the list's end gives false.
        if (character is PlayerCharacter)
        {
            if (playerHUDs == null || playerHUDs.Count <= character.Position)
            {
                return false;
            }

            return playerHUDs[character.Position].gameObject.activeSelf;
        }
        else
        {
            if (monsterHUDs == null || monsterHUDs.Count <= character.Position)
            {
                return false;
            }

            return monsterHUDs[character.Position].gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Updates the HUD and shows or hides monster HUDs.
    /// </summary>
    public void UpdateHUD()
    {
        // Returns until Start has built the panels.
        if (_panel == null)
        {
            return;
        }

        if (MasterManager.Instance.IsInBattleMode)
        {
            _panel.depth = _battleDepth;
            UpdateBattleHUDs();
        }
        else
        {
            _panel.depth = _baseDepth;
            HideMonsterHUDs();
            HidePlayerInitiatives();
            HideBattleHUD();
        }

        UpdatePlayerHuds();
    }

    /// <summary>
    /// Returns null when the party has no member at that Position, or when no monster is at it, so
    /// callers skip the update. The cast to T also gives null when the panel isn't of that type.
    /// </summary>
    private T GetHUD<T>(Character character) where T : CharacterHUD
    {
        if (character is PlayerCharacter)
        {
            if (!GameManager.Instance.players.ContainsKey(character.Position))
            {
                return null;
            }

            return playerHUDs[character.Position] as T;
        }
        else if (GameManager.Instance.monsterManager.GetMonster(character.Position) == null)
        {
            return null;
        }

        return monsterHUDs[character.Position] as T;
    }
    private void UpdateHP(Character character)
    {
        var characterHUD = GetHUD<CharacterHUD>(character);
        if (characterHUD != null)
        {
            characterHUD.UpdateHealth(character);
        }
    }

    private void UpdateMP(Character character)
    {
        // Monsters have no mana bar, so MP changes are only shown for players.
        if (character is MonsterCharacter)
        {
            return;
        }

        var playerHUD = GetHUD<PlayerHUD>(character);
        if (playerHUD != null)
        {
            playerHUD.UpdateMP(character);
        }
    }

    private void UpdateConditions(Character character)
    {
        var characterHUD = GetHUD<CharacterHUD>(character);
        if (characterHUD == null)
        {
            return;
        }

        // Clearing first stops conditions that have ended from staying on the panel.
        characterHUD.ClearConditions();
        characterHUD.SetConditions(character.conditions);
    }

    public static void UpdatePlayerHudVisibility()
    {
        // Looks up the screen registered as Panel-HUD, so this static entry works from code that
        // holds no HUD reference.
        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdatePlayerHuds();
    }

    private void UpdatePlayerHuds()
    {
        // Panel i is shown only when chair i has a party member. That member then gets every bar,
        // their conditions and their level refreshed, and the indicators are re-evaluated once
        // after the loop.
        for (int i = 0; i < playerHUDs.Count; i++)
        {
            var hasPlayer = GameManager.Instance.players.ContainsKey(i);
            playerHUDs[i].gameObject.SetActive(hasPlayer);
            if (!hasPlayer)
            {
                continue;
            }

            PlayerCharacter player = GameManager.Instance.players[i] as PlayerCharacter;
            UpdateHP(player);
            UpdateMP(player);
            UpdateXPBar(player);
            UpdateConditions(player);
            UpdateLevel(player);
        }

        UpdatePlayerIndicators();
    }

    public void UpdateXPBar(PlayerCharacter character)
    {
        var playerHUD = GetHUD<PlayerHUD>(character);
        if (playerHUD != null)
        {
            playerHUD.UpdateXP(character);
        }
    }

    private void UpdateLevel(PlayerCharacter player)
    {
        var playerHUD = GetHUD<PlayerHUD>(player);
        if (playerHUD != null)
        {
            playerHUD.levelText.text = Language.GetWithParams("Character_Level_Short", "Interface", player.Level);
        }
    }

    /// <summary>
    /// Resets the XP bars of the player characters.
    /// </summary>
    public void ClearXPBars()
    {
        for (int i = 0; i < playerHUDs.Count; i++)
        {
            playerHUDs[i].ClearXPBar();
        }
    }

    private void OnDisable()
    {
        // XP bars are reset whenever the HUD is disabled.
        ClearXPBars();
    }

    #endregion

    public System.Collections.IEnumerator InitHUDs()
    {
        // Reveals monster panels one by one from the end of the initiative order backwards. It
        // waits 0.2 seconds per character, players included, then 0.75 seconds at the end. With
        // three monsters and two players this takes 5 × 0.2 + 0.75 = 1.75 seconds.
        foreach (var c in Enumerable.Reverse(BattleManager.Instance.Initiative.Characters))
        {
            if (!c.isPlayer)
            {
                InitSpeficicMonsterHUD(c);
            }

            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.75f);
    }

    public void InitSpeficicMonsterHUD(Character c)
    {
        if (c == null)
        {
            return;
        }

        var monsterHUD = monsterHUDs[c.Position];
        MonsterManager mm = GameManager.Instance.monsterManager;

        if (c != null)
        {
            var widget = mm.GetMonsterSize(c.Position);
            Vector3 pos = mm.GetMonsterPos(c.Position, clampInBattle: true);
            // The panel goes 10 units plus the monster's HudOffset above the monster's position
            // plus its size in y. c must be a MonsterCharacter, because HudOffset is read through
            // a cast.
            pos.y += widget.y + 10 + (c as MonsterCharacter).HudOffset;
            float clampMaxY = mm.IsInFrontRow(c.Position) ? _monsterHudMaxYFrontrow : _monsterHudMaxYBackrow;
            float clampMinY = mm.IsInFrontRow(c.Position) ? 0 : _monsterHudMinYBackRow;
            // Example for a back-row monster at y 60 with height 70 and offset 0: 60 + 70 + 10 =
            // 140, which the 120 to 140 clamp keeps. With height 90 the result is 160, which
            // clamps to 140.
            pos.y = Mathf.Clamp(pos.y, clampMinY, clampMaxY);

            monsterHUD.transform.localPosition = pos;
            monsterHUD.gameObject.SetActive(true);
            monsterHUD.EnableInitiativeHighlight(false);
        }
        else
        {
            Debug.LogError("Monster was null! Not initializing hud.");
        }

        // Re-runs the full battle layout so the initiative numbers and the hiding of unused panels
        // include this panel.
        UpdateBattleHUDs();
    }

    /// <summary>
    /// Special case of InitHudSpecific for monsters, always transitions correctly.
    /// </summary>
    public void InitMonsterHUDs()
    {
        MonsterManager mm = GameManager.Instance.monsterManager;

        for (int i = 0; i < monsterHUDs.Count; i++)
        {
            // GetMonster gives null for an empty slot, and InitSpeficicMonsterHUD returns at once
            // for it, leaving that panel as it was.
            InitSpeficicMonsterHUD(mm.GetMonster(i));
        }

        UpdateBattleHUDs();
    }

    /// <summary>
    /// Walks the initiative order, skipping nulls and dead characters, and numbers the living ones
    /// from 1 in turn order; activeCharacter marks whose turn it is. Every panel used is collected.
    /// Afterwards, any unused monster panel is hidden and any unused player panel loses its
    /// initiative number.
    /// </summary>
    public void UpdateBattleHUDs(Character activeCharacter = null)
    {
        if (BattleManager.Instance.Initiative.Characters == null)
        {
            return;
        }

        List<CharacterHUD> hudsInUse = new List<CharacterHUD>();
        // Counts only living characters, so a dead one leaves no gap: with order A, dead B, C,
        // character C gets number 2.
        int lastInitiative = 0;
        foreach (var c in BattleManager.Instance.Initiative.Characters)
        {
            if (c == null)
            {
                continue;
            }

            if (c.isDead)
            {
                if (c.isPlayer)
                {
                    // A dead player also loses its initiative highlight and its conditions.
                    var playerHUD = playerHUDs[c.Position];
                    NGUITools.SetActive(playerHUD.initiativeHighlight.gameObject, false);
                    playerHUD.ClearConditions();
                }

                continue;
            }

            var hud = !c.isPlayer ? (CharacterHUD)monsterHUDs[c.Position] : playerHUDs[c.Position];
            hudsInUse.Add(hud);
            lastInitiative++;
            hud.UpdateInitiativeNumber(lastInitiative, c.isPlayer, c == activeCharacter);

            if (hud is MonsterHUD)
            {
                // Monster panels are re-centred on the monster's x plus 6 and resized for its
                // size. The health bars' foreground is shifted left by half the width, so a
                // 100-wide bar starts at -50.
                var w = healthBarWidths[(int)c.enemySize];
                hud.transform.SetLocalX(GameManager.Instance.monsterManager.GetMonsterPos(c.Position,
                    clampInBattle: true).x + 6);
                hud.background.width = w;
                hud.turnHighlight.width = w + 15;
                hud.health.foregroundWidget.transform.SetLocalX(-0.5f * w);
                hud.healthHighlight.foregroundWidget.transform.SetLocalX(-0.5f * w);
                hud.UpdateHealth(c, w);
            }

            if (hud is PlayerHUD)
            {
                hud.UpdateHealth(c);
                (hud as PlayerHUD).UpdateMP(c);
            }

            hud.SetConditions(c.conditions);
        }

        HideMonsterHUDs(hudsInUse);
        HidePlayerInitiatives(hudsInUse);
    }

    public void HideBattleHUD()
    {
        HideMonsterHUDs();
        HidePlayerInitiatives();

        terrainEffectHud.ClearAndHide();
    }

    public void HideMonsterHUDs()
    {
        HideMonsterHUDs(null);
    }

    private void HideMonsterHUDs(List<CharacterHUD> hudsInUse)
    {
        monsterHUDs.ForEach(X =>
        {
            // A null list means every monster panel is hidden.
            bool hudInUse = hudsInUse != null && hudsInUse.Contains(X);
            if (!hudInUse)
            {
                NGUITools.SetActive(X.gameObject, false);
                // Besides being deactivated, the panel is moved to world y 900.
                X.transform.position = new Vector3(0, 900, 0);
            }
        });
    }

    public void HidePlayerInitiatives()
    {
        HidePlayerInitiatives(null);
    }

    private void HidePlayerInitiatives(List<CharacterHUD> hudsInUse)
    {
        foreach (PlayerHUD playerHUD in playerHUDs)
        {
            // A null list clears the initiative number and highlight of every player panel.
            if (hudsInUse == null || !hudsInUse.Contains(playerHUD))
            {
                playerHUD.EnableInitiativeHighlight(false);
                playerHUD.UpdateInitiativeNumber(-1, true, false);
            }
        }
    }

    public void PlayInitiative(int position, bool isPlayer)
    {
        if (isPlayer)
        {
            var playerHUD = playerHUDs[position];
            // HideInitiative reverses this, and for players it also clears the number.
            playerHUD.EnableInitiativeHighlight(true);
        }
        else
        {
            var monsterHUD = monsterHUDs[position];
            monsterHUD.EnableInitiativeHighlight(true);
        }
    }

    private void ShowTerrainEffectHud()
    {
        // Toggles the terrain panel's description container, not the panel itself.
        terrainEffectHud.ToggleDescriptionContainer();
    }

    public void HideInitiative(int position, bool isPlayer)
    {
        if (isPlayer)
        {
            var playerHUD = playerHUDs[position];
            playerHUD.EnableInitiativeHighlight(false);
            playerHUD.UpdateInitiativeNumber(-1, true, false);
        }
        else
        {
            var monsterHUD = monsterHUDs[position];
            monsterHUD.EnableInitiativeHighlight(false);
        }
    }

    public void ClearConditions()
    {
        // Only player panels are cleared; monster panels keep theirs.
        foreach (var playerHUD in playerHUDs)
        {
            playerHUD.ClearConditions();
        }
    }
}
