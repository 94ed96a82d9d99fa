/*
 * Gathers static game helpers that read Unity input, the screen size and singleton managers such
 * as GameManager, ScreenHelper, MediaLibrary and GoodieManager, and then return values or spawn UI
 * objects. Several pieces of game math live here as plain formulas: experience per level, monster
 * and player screen slots, resisted damage, aggro exposure and gold bonuses. Player selection
 * treats indices 0 to 4 as party chairs keyed in GameManager.Instance.players, and indices from 5
 * up as tavern players. The label helpers instantiate effect prefabs by name, parent them under a
 * UI transform and set text, depth, scale and color, and the lifetime overload builds on the
 * general one.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform = Jalriria.Platform;
using Random = UnityEngine.Random;

public static class Helper
{
    /// <summary>
    /// Multiplier for right-stick deflection in ControllerScroll, so a full deflection moves the
    /// scroll view 8 units per call.
    /// </summary>
    private const float controllerScrollSpeed = 8;

    public static class Screens
    {
        public const string PanelGoodieShop = "Panel-GoodieShop";
        public const string PanelLoadingIndicator = "Panel-LoadingIndicator";
    }

    public static float GoldPct
    {
        get { return 0.75f; }

    }
    /// <summary>
    /// Combines touch and wheel input into one vertical amount: a touch that moved 100 pixels up
    /// adds 0.1, and the mouse wheel delta is then subtracted from the sum.
    /// </summary>
    public static float TouchScroll()
    {
        float vy = 0;
        foreach (Touch t in Input.touches)
        {
            vy += t.deltaPosition.y*0.001f;
        }
        vy -= Input.GetAxis("Mouse ScrollWheel");
        return vy;
    }

    public static Platform GetPlatform()
    {
        return Platform.GooglePlay;
    }

	public static void PauseGame( bool pause )
	{
		// Pausing sets the time scale to 0 and resuming sets it to exactly 1, so any other time
		// scale set elsewhere is replaced on resume.
		int p = pause ? 0 : 1;

		Time.timeScale = p;
	}

    public static void ControllerScroll(UIScrollView scrollView, bool xAxis, bool yAxis)
    {
        // Stick values are negated, so a full right deflection gives dx of -1 and a move of -8 on
        // x.
        float dx = xAxis ? -InControl.InputManager.ActiveDevice.RightStickX.Value : 0;
        float dy = yAxis ? -InControl.InputManager.ActiveDevice.RightStickY.Value : 0;

        Vector3 scrollVector = new Vector3(dx, dy) * controllerScrollSpeed;

        if (scrollVector != Vector3.zero)
        {
            // The SpringPanel is turned off first so it does not keep pulling the view toward an
            // earlier target while the stick moves it. RestrictWithinBounds(true) then clamps the
            // view inside its bounds at once.
            SpringPanel s = scrollView.GetComponent<SpringPanel>();
            if (s != null) s.enabled = false;

            scrollView.MoveRelative(scrollVector);
            scrollView.RestrictWithinBounds(true);
        }
    }

    /// <summary>
    /// Arguments are fractions of the screen: on a 1920x1080 screen, left 0.25 and width 0.5 give x
    /// 480 and width 960.
    /// </summary>
    public static Rect DynamicRect(float left, float top, float width, float height)
    {
        Rect r = new Rect(Screen.width * left,
                          Screen.height * top,
                          Screen.width * width,
                          Screen.height * height);
        return r;
    }

    public static string NumberToHuman(int f)
    {
        // Values above 999 get group separators, so 12345 becomes 12,345; smaller values,
        // including all negatives, print plainly.
        return f > 999 ? f.ToString("0,000") : f.ToString();
    }

    public static string NumberToHuman(float f)
    {
        // Always shows two decimals: 12.3 becomes 12.30 and 1234.5 becomes 1,234.50.
        return f > 999 ? f.ToString("0,000.00") : f.ToString("0.00");
    }

    public static int ExpToNextLevel(int level)
    {
        // Quadratic curve: level 0 needs 30, level 2 needs 150 and level 10 needs 3030.
        return level * level * 30 + 30;
    }

    public static Vector2 MonsterScreenPosition(int index)
    {
        // Slots fan out from x 0.3 using integer halving. Odd indices step right (1 gives 0.42, 3
        // gives 0.54) and even ones step left (2 gives 0.18, 4 gives 0.06). Slots 1, 2, 5 and 6
        // sit 0.06 higher.
        return new Vector2
            {
                x = 0.3f + (index % 2 != 0 ? (index + 1)/2*0.12f : -(index/2)*0.12f),
                y = 0.1f + (index == 6 || index == 2 || index == 1 || index == 5 ? 0.06f : 0.00f)
            };
    }

    public static float PlayerScreenPosition( int index )
    {
        return 0.2f*index;
    }

    public static PopupQuestion ShowGetMoreGoldQuestion(string message)
    {
        // On PC the popup is a plain notice with only an OK button. Elsewhere it asks yes or no
        // and uses the caller's message unless that is null or empty; a yes answer switches to the
        // GetGold panel state.
        Popup.QuestionOptions qo = new Popup.QuestionOptions();
        qo.Title(Language.Get("GetGoldDialog_Title"));
        if (GameManager.Instance.IsPC)
        {
            qo.Message(Language.Get("GetGoldDialog_Message_PC", "Interface"));
            qo.cancelButton = false;
            qo.OkButtonText(Language.Get("Alert_Ok"));
        }
        else
        {
            qo.Message(!string.IsNullOrEmpty( message ) ? message : Language.Get("GetGoldDialog_Message"));
            qo.OkButtonText(Language.Get("GetGoldDialog_YesButton"));
            qo.responseDelegate = X => {
                    if (X)
                    {
                        ScreenHelper.Instance.Trigger(PanelStates.GetGold);
                    }
                };
            qo.CancelButtonText(Language.Get("GetGoldDialog_NoButton"));
        }

        return PopupQuestion.Show(qo);
    }

    public static int GetNextPlayer(int playerSelected, bool isNext)
    {
        // Indices 0 to 4 are chairs looked up in players, and indices from 5 map to tavernPlayers
        // with an offset of 5.
        bool firstListSelected = playerSelected < 5;

        if(firstListSelected)
        {
            // Steps around 0 to 4 with wrap-around and skips empty chairs. Going forward from 4
            // with chairs {0,2,4} lands on 0; going backward from 0, Repeat(-1,5) gives 4. The
            // loop only ends on an occupied chair, so at least one must exist.
            do
            {
                playerSelected = Mathf.RoundToInt(Mathf.Repeat(playerSelected + (isNext ? 1 : -1), 5));
            } while (!GameManager.Instance.players.ContainsKey(playerSelected));
        }
        else
        {
            int b = playerSelected - 5;
            // Tavern indices wrap over the list count: with 3 tavern players, stepping forward
            // from 7 gives b of 0 and so 5.
            b = Mathf.RoundToInt(Mathf.Repeat(b + (isNext ? 1 : -1), GameManager.Instance.tavernPlayers.Count));
            playerSelected = 5 + b;
        }

        return playerSelected;
    }

    public static bool CanCyclePlayer(int playerSelected)
    {
        // True only when stepping forward reaches a different index; with a single occupied chair,
        // the step comes back to itself.
        return GetNextPlayer(playerSelected, true) != playerSelected;
    }

    public static int GetFirstEmptyChair()
    {

        // Chairs are tried in the order 2, 3, 1, 4, 0, and -1 means all five are taken.
        return !GameManager.Instance.players.ContainsKey(2) ? 2 :
               !GameManager.Instance.players.ContainsKey(3) ? 3 :
               !GameManager.Instance.players.ContainsKey(1) ? 1 :
               !GameManager.Instance.players.ContainsKey(4) ? 4 :
               !GameManager.Instance.players.ContainsKey(0) ? 0 : -1;
    }

   

    public static void CalculateCharacterGoldBonuses (float goldGained, out int totalGoldItemBonusAmount)
    {
        float totalGoldBonusPercentage = 0;
        foreach (Character ch in GameManager.Instance.players.Values)
        {
            totalGoldBonusPercentage += ch.PassiveExtraGold();
        }

        totalGoldBonusPercentage += GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupGoldBonus, false);

        // Player passives and the group item bonus are summed as fractions. With 200 gold and a
        // total of 0.15, the bonus is 30, rounded down.
        totalGoldItemBonusAmount = Mathf.FloorToInt(goldGained * totalGoldBonusPercentage);
    }

    /// <summary>
    /// relation of this atk in being atacked
    /// if persons = 1 -> exposure = 1
    /// if this char is 10% atkd of two, this char = 0.1
    /// returns value between 0 and 1
    /// </summary>
    public static float Exposure(int aggro)
    {
        // Only living players count toward the total. Aggro 10 against a living total of 40 gives
        // 0.25. The Max keeps the result at 1 when aggro exceeds the total, and zero aggro with a
        // positive total gives 0.
        float totalAggro = 0;
        foreach (Character c in GameManager.Instance.players.Values)
            if (!c.isDead)
                totalAggro += c.aggro;

        if (totalAggro == 0 && aggro == 0)
            return 1;

        return (float)aggro / Mathf.Max(totalAggro, (float)aggro);
    }

    public static GameObject LabelEffect(string text, Vector3 position, float size, bool useHalfBold)
    {
        // Uses a default upward velocity of 0.7 and Color.clear, which leaves the prefab's own
        // color.
        return LabelEffect(text, position, size, new Vector3(0, 0.7f, 0), Color.clear, useHalfBold);
    }
	//This function is only for damage and score labels
    public static GameObject CombatLabelEffect(string text, Vector3 position, Vector3 offset, float size, Color color, bool useHalfBold, bool enableColorTween)
    {
        Transform combatLabelTransform = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
		GameObject damageLabel = null;
        if(useHalfBold)
            damageLabel = (GameObject)UnityEngine.Object.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabel"));
        else
            damageLabel = (GameObject)UnityEngine.Object.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabelHalf"));
        // Parents under the combat effects panel's transform, or under ScreenHelper when that is
        // null.
        damageLabel.transform.parent = combatLabelTransform != null ? combatLabelTransform : ScreenHelper.Instance.transform; ;
        damageLabel.GetComponent<EffectLabel>().velocity = new Vector3(0, 0.5f, 0);
		
		//For now this occur just inside combat mode
		if(enableColorTween)
			damageLabel.GetComponent<SuperEffectiveColorTweener>().enabled = true;
		
        UILabel ul = damageLabel.GetComponent<UILabel>();
        ul.text = text;
        ul.depth = 105;
        ul.MakePixelPerfect();
        damageLabel.transform.localScale = Vector3.one;
        // The position is set in world space first, and the offset is then added in the parent's
        // local space.
        damageLabel.transform.position = position;
		damageLabel.transform.localPosition += offset;
        if (color != Color.clear)
        {
            ul.color = color;
        }

        return damageLabel;
    }

    public static GameObject LabelEffect(string text, Vector3 position, float size, Vector3 velocity, Color color, bool useHalfBold, Transform parent = null)
    {
		GameObject damageLabel = null;
        if(useHalfBold)
            damageLabel = (GameObject)UnityEngine.Object.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabelHalf"));
        else
            damageLabel = (GameObject)UnityEngine.Object.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabel"));
        damageLabel.transform.parent = parent != null ? parent : ScreenHelper.Instance.transform;
        damageLabel.GetComponent<EffectLabel>().velocity = velocity;
        UILabel ul = damageLabel.GetComponent<UILabel>();
        ul.text = text;
        ul.depth = 105;
        ul.MakePixelPerfect();
        // Assigning a parent keeps the world scale, so the local scale is reset to one afterwards.
        damageLabel.transform.localScale = Vector3.one;
        // When a parent is given, position is a local coordinate; without one the label goes under
        // ScreenHelper and position is a world coordinate.
        if (parent != null)
            damageLabel.transform.localPosition = position;
        else
            damageLabel.transform.position = position;
        if (color != Color.clear)
        {
            ul.color = color;
        }

        return damageLabel;
    }

    public static GameObject LabelEffect(string text, Vector3 position, float size, Vector3 velocity, Color color, float lifeTime, bool useHalfBold)
    {        
        GameObject damageLabel = LabelEffect(text, position, size, velocity, color, useHalfBold);
        // Sets the lifetime only after the general overload has created and parented the label.
        damageLabel.GetComponent<EffectLabel>().Lifetime = lifeTime;
        return damageLabel;
    }

    public static string Translate(string key, string s)
    {
        string translatedKey = Language.Get(key);
        // Returns the fallback s when the lookup is empty or contains the marker #!#.
        if (!translatedKey.Contains("#!#") && translatedKey.Length > 0)
        {
            return translatedKey;
        }
        return s;
    }

    public static string Translate(string key)
    {
        return Language.Get(key);
    }

    public static void FadeToBlack(float alpha, float time)
    {
        // Fading in activates the overlay before the tween starts so it can be seen. Fading to
        // zero leaves the overlay active until the tween time has passed, and then the coroutine
        // hides it. The coroutine runs on GameManager because a static class cannot start one.
        if (alpha > 0f)
        {
            GameLibrary.Instance.fadeToBlack.gameObject.SetActive(true);
        }
        else
        {
            GameManager.Instance.StartCoroutine(Disable(time));
        }

        TweenAlpha.Begin(GameLibrary.Instance.fadeToBlack.gameObject, time, alpha);
    }

    private static IEnumerator Disable(float time)
    {
        yield return new WaitForSeconds(time);
        GameLibrary.Instance.fadeToBlack.gameObject.SetActive(false);
    }

    public static string EmptySprite
    {
        get { return "__120984_asdfoir"; }
    }

    public static int GetResistedDamage(int damage, int damageResistance)
    {
        int resistedDamage = damage - damageResistance;
        // At least half the damage, rounded, gets through, and never less than 1. Damage 10 with
        // resistance 3 gives 7; with resistance 8 it gives 5.
        return Mathf.Max(1, Mathf.Max(Mathf.RoundToInt(damage * 0.5f), resistedDamage));
    }

	public static GameObject GetMonsterSprite(UIAtlas atlas, Character monster)
	{
		// Builds an empty container under ScreenHelper and adds the monster's first idle frame,
		// pivoted at its bottom and shifted 4 units right. The container is returned, not the
		// sprite.
		GameObject obj = new GameObject("MonsterSprite");
		obj.transform.SetParentKeepingLocalScale(ScreenHelper.Instance.transform);
        obj.transform.localPosition = Vector3.zero;
        UISprite monsterSprite = NGUITools.AddSprite(obj, atlas, monster.SpriteName + "-idle-1");
        monsterSprite.pivot = UIWidget.Pivot.Bottom;
        monsterSprite.transform.localPosition = new Vector3(4f,0);

        monsterSprite.MakePixelPerfect();        
        return (obj);
    }

}
