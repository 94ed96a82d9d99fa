/*
 * Draws one character's battle HUD: initiative number and turn highlight, a health bar with a
 * damage highlight, and condition icons. Health changes run as a coroutine that follows c.hp each
 * frame until it equals c.hpTarget, then handles death. Conditions are kept in a dictionary keyed
 * by type, so each type has at most one icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterHUD : MonoBehaviour
{
	public UISprite  		background;
	public UISprite			initiative;
	public UISprite			initiativeHighlight;

	public UISlider			health;
	public UISlider			healthHighlight;	

	public UISprite			turnHighlight;
	
	protected UISpriteAnimation		_initiativeAnimation;
	protected UISpriteAnimation		_healthHighlightAnimation;
	/// <summary>
	/// Maps each condition type to its icon. As a SortedDictionary it lists icons in the order of
	/// the type's values.
	/// </summary>
	protected SortedDictionary<Condition.ConditionType, UISprite> _condDict = new SortedDictionary<Condition.ConditionType, UISprite>();

	/// <summary>
	/// Both highlight objects must carry a UISpriteAnimation, as the initiative and health code
	/// uses them without null checks.
	/// </summary>
	protected virtual void Awake()
	{
		_initiativeAnimation = initiativeHighlight.GetComponent<UISpriteAnimation>();
		_healthHighlightAnimation = healthHighlight.foregroundWidget.GetComponent<UISpriteAnimation>();
	}


	#region Initiative:
	public void UpdateInitiativeNumber( int number, bool isPlayer, bool enableHighlight = false )
	{
		if( isPlayer )
		{
			// For players, a number below 0 moves the badge to y 700, out of view; otherwise it
			// sits at y 6.
			float yStart = number > -1 ? 6f : 700f;
			initiative.transform.localPosition = new Vector3(0f, yStart, 0f);
		}

		SetActive( initiative.gameObject, true );
		// Numbers are padded to two digits, so 3 gives "battle_initiative_03".
		initiative.spriteName = "battle_initiative_" + number.ToString("D2");
		
		EnableInitiativeHighlight( enableHighlight );
	}

	public virtual void EnableInitiativeHighlight( bool enabled )
	{
		SetActive( initiativeHighlight.gameObject, enabled );
		SetActive( turnHighlight.gameObject, enabled );
		_initiativeAnimation.enabled = enabled;

		// Restarting from the first frame makes each new turn replay the highlight animation.
		if( enabled ) _initiativeAnimation.ResetToBeginning();
	}

	protected void SetActive( GameObject target, bool enabled )
	{	
		target.SetActive( enabled );
	}
	#endregion


	#region Health:
	public void UpdateHealth( Character c, int width=-1 )
	{
		// A coroutine cannot be started on an inactive object, so updates are skipped while hidden
		// or after death.
		if( !gameObject.activeSelf || c.isDead ) 
			return;

		if( width > -1 )
		{
			// Both bars get the same width, one less than the value passed.
			health.foregroundWidget.width = width-1;
			healthHighlight.foregroundWidget.width = health.foregroundWidget.width;
		}

		StartCoroutine( UpdateHealthCoroutine(c) );
	}

	protected IEnumerator UpdateHealthCoroutine( Character c )
	{
		// Example: maxHP 100, hp 80, target 50 gives damage 30. The highlight covers 0.3 of the
		// bar and starts half of the bar width to the right of the health bar.
		if( c.hpTarget < c.hp )
		{
			SetActive( healthHighlight.gameObject, true );
			_healthHighlightAnimation.ResetToBeginning();
			
			int damage = c.hp - c.hpTarget;
			float width = (float)c.hpTarget / (float)c.maxHP;
			healthHighlight.value = (float)damage / (float)c.maxHP;
			healthHighlight.ForceUpdate();
			healthHighlight.transform.SetLocalX(health.transform.localPosition.x + width * health.foregroundWidget.width );
		}

		// Nothing in this loop changes hp or hpTarget, so it ends only once c.hp has reached
		// c.hpTarget.
		while( c.hp != c.hpTarget )
		{
			
			health.value = (float)c.hp / (float)c.maxHP;
			health.ForceUpdate();
			yield return null;
		}
		
		health.value = (float)c.hp / (float)c.maxHP;
		health.ForceUpdate();

		// Waits for the death coroutine before refreshing that character's indicators on the main
		// HUD.
		if( c.hp == 0 )
		{
			yield return StartCoroutine( c.Die() );
			ScreenHelper.Instance.GetScreen<HUD>( "Panel-HUD" ).UpdateSpecificPlayerIndicators( c );
		}
	}
	#endregion


	#region Conditions:
	/// <summary>
	/// Removes icons whose type is no longer listed and adds icons for new types. Icons already
	/// shown are kept, and a type listed twice gets only one icon.
	/// </summary>
	public void SetConditions( List<Condition> conditions )
	{
		var removeKeys = new List<Condition.ConditionType>();

		foreach( KeyValuePair <Condition.ConditionType, UISprite> kvp in _condDict )
		{
			if (conditions.Find(X => X != null && X.condition == kvp.Key) == null)
			{
				removeKeys.Add(kvp.Key);
			}
		}

		// Removal is gathered first because the dictionary cannot be changed while it is being
		// enumerated.
		removeKeys.ForEach(X => RemoveCondition(X));

		foreach( Condition c in conditions )
		{
			if (c != null) {
				if (!_condDict.ContainsKey (c.condition)) {
					AddCondition (c);
				}
			}
			
		}


		PositionConditionGraphics();
	}

	public void ClearConditions()
	{
		foreach( var kvp in _condDict )
		{
			Destroy( kvp.Value.gameObject );
		}
		
		_condDict.Clear();
	}

	private void AddCondition( Condition condition )
	{
		// The icon uses the background's atlas and is pivoted at its top right.
		UISprite sprite = NGUITools.AddSprite( gameObject, background.atlas, condition.Sprite );
		sprite.gameObject.name = condition.ToString();
		sprite.pivot = UIWidget.Pivot.TopRight;
		sprite.MakePixelPerfect();

		// A "ConditionHighlight" prefab from Resources is placed on the icon, one depth above it
		// so it draws on top.
		GameObject go = Instantiate( Resources.Load( "ConditionHighlight" ) ) as GameObject;
		go.transform.parent = sprite.transform;
		go.transform.localPosition = Vector3.zero;
		go.GetComponent<UISprite>().depth = sprite.depth + 1;
		
		_condDict.Add( condition.condition, sprite );
	}

	private void RemoveCondition( Condition.ConditionType condition )
	{
		if( _condDict.ContainsKey( condition ) )
		{
			UISprite sprite = _condDict[condition];
			_condDict.Remove( condition );
			Destroy( sprite.gameObject );
		}
	}

	/// <summary>
	/// In this class every icon is hidden; subclasses override this to lay the icons out.
	/// </summary>
	protected virtual void PositionConditionGraphics()
	{
		 foreach( var sprite in _condDict.Values )
		{
			sprite.gameObject.SetActive( false );
		}
	}
	#endregion
}
