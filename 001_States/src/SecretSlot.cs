/*
 * Shows one slot of the secret-search screen. Setup marks the slot found or hidden from a Secret,
 * and takes the icon from the item atlas for treasure or the search atlas otherwise. Reveal plays
 * the chest-opening coroutine. The coroutine floats in the icon with a sparkle when something was
 * found, or shows smoke and plays the chest animation backwards.
 */
using UnityEngine;

public class SecretSlot : MonoBehaviour
{
	[SerializeField] UISpriteAnimation	_backgroundAnim;
    [SerializeField] UISpriteAnimation  _smoke;
    [SerializeField] UISpriteAnimation  _sparkle;
    [SerializeField] UISprite			_iconBg;
	[SerializeField] UISprite			_icon;
	[SerializeField] JalririaSimpleButton	_button;
	[SerializeField] UILabel			_clues;

	bool				_revealed = false;

	public bool Revealed
	{
		get
		{
			return _revealed;
		}
	}

	public void Setup(Secret s, UIAtlas itemAtlas, UIAtlas searchAtlas)
	{
		// Only found slots take clicks.
		collider.enabled = s.Found;
		_backgroundAnim.enabled = false;

		_iconBg.gameObject.SetActive( s.Found );
        _smoke.gameObject.SetActive(false);
        _sparkle.gameObject.SetActive(false);

        _backgroundAnim.GetComponent<UISprite>().spriteName = ( ! s.Found ) ? "search_chest-1" : "search_chest-6";

		if ( s.Type == Secret.SecretType.treasure )
		{
			_icon.atlas = itemAtlas;
			_icon.spriteName = s.GetItem().SpriteName;
		}
		else
		{
			_icon.atlas = searchAtlas;
			_icon.spriteName = s.Icon;
		}

		SetDifficulty( s );
	}

	public void SetButtonCallback(string callback, MonoBehaviour target, params object[] args)
	{
		_button.SetClickDelegate( callback, target, args );
	}
	
	public void SetDifficulty( Secret s )
	{
		_clues.text = s.SuccessRate.ToString();
		_revealed = s.Found;
	}

	public void SelectButton( bool selected )
	{
		_iconBg.spriteName = ( ! selected ) ? "search_slot_found" : "search_slot_selected";
	}

	public void Reveal(bool foundStuff)
	{
	    // Reveal does not set _revealed. It stays as SetDifficulty left it, from Secret.Found.
	    if ( ! _revealed )
        {
			StartCoroutine( RevealAnim( foundStuff ) );
		}
	}

	System.Collections.IEnumerator RevealAnim(bool foundStuff)
	{
		_backgroundAnim.ResetToBeginning();
		_backgroundAnim.enabled = true;

		yield return new WaitForSeconds( 0.35f );

		// The icon starts at y -3 and tweens to 7 over half a second while fading from 0 to 1.
		_iconBg.transform.SetLocalY(-3.0f);
		Vector3 toPos = _iconBg.transform.localPosition;
        toPos.y += 10f;
		TweenPosition.Begin(_iconBg.gameObject, 0.5f, toPos);
		_iconBg.alpha = 0;
		TweenAlpha.Begin(_iconBg.gameObject, 0.5f, 1);
		_iconBg.gameObject.SetActive( foundStuff );

		_sparkle.gameObject.SetActive(foundStuff);
		_sparkle.ResetToBeginning();
		if (!foundStuff)
		{
		    _smoke.ResetToBeginning();
            _smoke.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.6f);
			_backgroundAnim.ResetAndReverse();
		}
	}
}
