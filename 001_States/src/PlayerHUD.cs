/*
 * Extends CharacterHUD with energy, XP, death and level-up displays. UpdateMP starts a coroutine
 * that tracks player.mp each frame until it reaches mpTarget. UpdateEnergyUsageIndicator previews
 * a skill cost on the energy bar and, when allowed, on the health bar. UpdateXP animates the XP
 * bar while gainedXP drains; the UpdatingXP flag guards it, and ClearXPBar cancels it. Condition
 * icons are laid out in rows of three and centered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class PlayerHUD : CharacterHUD
{
	public UILabel levelText;
	public UISlider energy;
	public UISlider energyHighlight;
	public GameObject dead;
	public GameObject levelUp;

    public UISlider xpSlider;
    public UISlider xpSliderHighlight;

    [SerializeField] private UISlider _energyLossHighlight;
    [SerializeField] private UISlider _healthLossHighlight;

	protected UISpriteAnimation _energyHighlightAnimation;
	protected UISpriteAnimation _deathAnimation;
	protected UISprite _deathSprite;

    public bool UpdatingXP { get; private set; }

    private Coroutine _xpCoroutine;

    protected override void Awake()
	{
		// Base setup runs first. This assumes the energy highlight foreground and the dead object
		// carry the named components.
		base.Awake();

		_energyHighlightAnimation = energyHighlight.foregroundWidget.GetComponent<UISpriteAnimation>();
		_deathAnimation = dead.GetComponent<UISpriteAnimation>();
		_deathSprite = dead.GetComponent<UISprite>();
	}

	public void EnableDeadAnimation(bool enabled)
	{
		// When a running death animation is switched off, the sprite is reset to its first frame
		// so the next showing starts there.
		if(enabled == false && _deathAnimation.enabled)
		{
			_deathSprite.spriteName = "tabletop_playerdeath_01";
		}

		_deathAnimation.gameObject.SetActive(enabled);
		_deathAnimation.enabled = enabled;
	}

	public void EnableLevelUpAnimation(bool enabled)
	{
		levelUp.SetActive(enabled);
	}

	public void UpdateMP(Character player)
	{
		if(!gameObject.activeSelf || player.isDead)
		{
			return;
		}

		StartCoroutine(UpdateMPCoroutine(player));
	}

	private IEnumerator UpdateMPCoroutine(Character player)
	{
		// The highlight flashes only when energy is about to fall.
		if(player.mpTarget < player.mp)
		{
			_energyHighlightAnimation.ResetToBeginning();
			SetActive(energyHighlight.gameObject, true);
		}

		int maxMp = player.maxMP;

		if(maxMp > 0)
		{
			energy.value = (float)player.mp / (float)maxMp;
		}
		else
		{
			energy.value = 0f;
			energyHighlight.value = 0f;
		}

		energy.ForceUpdate();

		// This polls until other code moves mp onto mpTarget, redrawing both bars every frame.
		while(player.mp != player.mpTarget)
		{
			energy.value = (float)player.mp / (float)player.maxMP;
			energy.ForceUpdate();

			energyHighlight.value = (float)player.mp / (float)player.maxMP;
			energyHighlight.ForceUpdate();

			yield return null;
		}

		energy.value = maxMp > 0 ? (float)player.mp / (float)maxMp : 0f;
		energy.ForceUpdate();
		energyHighlight.value = maxMp > 0 ? (float)player.mp / (float)maxMp : 0f;
		energyHighlight.ForceUpdate();
	}

	public override void EnableInitiativeHighlight(bool enabled)
	{
		// Hiding moves the highlight off to y=700 rather than deactivating it. The base method
		// runs only when enabling.
		float yPos = (enabled == false) ? 700 : 6;

		initiativeHighlight.transform.localPosition = new Vector3(0, yPos, 0);

		if(enabled == true)
		{
			base.EnableInitiativeHighlight(enabled);
		}
		else
		{
			NGUITools.SetActive(turnHighlight.gameObject, false);
		}
	}

    public void UpdateEnergyUsageIndicator(PlayerCharacter player, int manaCost)
    {
        // Example: cost 30, mp 20, maxMP 50 and maxHP 100 give an mp loss of 1 (the whole bar) and
        // an hp loss of (30-20)/100 = 0.1.
        float mpLossValue = (float)manaCost / (float)player.maxMP;
        float hpLossValue = 0f;
        bool canUseHp = player.CanUseHpAsMp;

        if (player.mp < manaCost)
        {
            mpLossValue = 1f;
            hpLossValue = ((float)manaCost - player.mp) / (float)player.maxHP;
        }

        UpdateValueLossIndicator(energy, _energyLossHighlight, player, mpLossValue);

        if(canUseHp)
        {
            UpdateValueLossIndicator(health, _healthLossHighlight, player, hpLossValue);
        }
    }

    /// <summary>
    /// The highlight is sized to the filled part of the value bar, so its value is the loss
    /// relative to that part. Example: value 0.8 and width 200 give a highlight 160 wide; a loss of
    /// 0.2 becomes 0.25, or 40 px, which is 0.2 of the full bar.
    /// </summary>
    private void UpdateValueLossIndicator(UISlider valueSlider, UISlider highlightSlider, PlayerCharacter player, float value)
    {
        bool visible = value > 0f;
        NGUITools.SetActive(highlightSlider.gameObject, visible);

        if(visible == true)
        {
            int left = Mathf.CeilToInt(valueSlider.value * valueSlider.foregroundWidget.width);
            highlightSlider.foregroundWidget.width = left;

            highlightSlider.value = value / valueSlider.value;
        }
    }

    public void EnableHighlights(bool enabled)
    {
        NGUITools.SetActive(_energyLossHighlight.gameObject, enabled);
        NGUITools.SetActive(_healthLossHighlight.gameObject, enabled);
    }

    public void UpdateXP(PlayerCharacter player)
    {
        // StartCoroutine runs synchronously up to the first yield, so UpdatingXP is already true
        // when this returns, and a second call is ignored.
        if(UpdatingXP == false)
        {
            _xpCoroutine = StartCoroutine(UpdateXPBarCoroutine(player));
        }
    }

    public void ClearXPBar()
    {
        if(_xpCoroutine != null)
        {
            StopCoroutine(_xpCoroutine);
            _xpCoroutine = null;
        }
        UpdatingXP = false;
        NGUITools.SetActive(xpSlider.gameObject, false);
        NGUITools.SetActive(xpSliderHighlight.gameObject, false);
    }

    private IEnumerator UpdateXPBarCoroutine(PlayerCharacter player)
    {
        if (player.gainedXP == 0)
        {
            NGUITools.SetActive(xpSliderHighlight.gameObject, false);
            NGUITools.SetActive(xpSlider.gameObject, false);

            yield break;
        }
        else
        {
            UpdatingXP = true;
            NGUITools.SetActive(xpSlider.gameObject, true);
            
            // The fraction is capped at 1 so XP past the threshold does not overfill the bar.
            xpSlider.value = Mathf.Min((float)player.experience / (float)Helper.ExpToNextLevel(player.Level), 1f);

            xpSliderHighlight.value = xpSlider.value;
            xpSliderHighlight.foregroundWidget.GetComponent<UISpriteAnimation>().ResetToBeginning();
        }

        yield return new WaitForSeconds(0.2f);
        
        NGUITools.SetActive(xpSliderHighlight.gameObject, true);
        player.CreateEffect("restorationXP");

        // This polls until other code drains gainedXP to 0, then keeps the bar on screen for 2
        // more seconds.
        while (player.gainedXP > 0)
        {
            xpSlider.value = Mathf.Min((float)player.experience / (float)Helper.ExpToNextLevel(player.Level), 1f);
            
            yield return null;
        }

        yield return new WaitForSeconds(2);

        NGUITools.SetActive(xpSliderHighlight.gameObject, false);
        NGUITools.SetActive(xpSlider.gameObject, false);
        UpdatingXP = false;

        yield break;
    }

	protected override void PositionConditionGraphics()
	{
		var worldCorners = background.worldCorners;
		Vector3 labelCorner = worldCorners[3];
		int i = 0;

		foreach(var kvp in _condDict)
		{
			UISprite condSprite = kvp.Value;

			condSprite.transform.position = labelCorner;

			// Icons form rows of three going left and down. Example: i=4 gives row 1 and column 1,
			// offset (-w, -h+3).
			int row = i / 3;
			int column = i % 3;

			float yOffset = -row * condSprite.height + 3;
			float xOffset = -column * condSprite.width;

			condSprite.transform.localPosition += new Vector3(xOffset, yOffset);

			++i;
		}

        foreach(var kvp in _condDict)
        {
            UISprite sprite = kvp.Value;

            // Every icon gets the same shift. One icon: 0.5, shifted -w/2-2. Two icons: 0, shifted
            // -2. Three or more: about -0.167, shifted +w/6+2.
            float alignmentOffset = 1f / Mathf.Min(_condDict.Count, 3);
            alignmentOffset -= 0.5f;

            sprite.transform.localPosition += new Vector3(-sprite.width * alignmentOffset + (alignmentOffset < 0f ? 2f : -2f), 0f);
        }
	}
}
