/*
 * Plays a singleton place-name banner: the sprite animation runs to frame 6 while the label fades
 * in, holds for a configured delay, resumes from frame 7 while the label fades out, then hides
 * itself. The running coroutine is stored so that overlapping requests are ignored and playback
 * restarts after reactivation.
 */
using UnityEngine;
using System.Collections;

public class LocationNameAnimation : MonoBehaviour
{
	private static LocationNameAnimation _instance;
	
	private UISpriteAnimation _animation;
	
	private IEnumerator _coroutine;
	
	private UISprite _sprite;
	
	private UILabel _placeNameLabel;

	public static bool IsShowing
	{
		get
		{
			return _instance._coroutine != null;
		}
	}
	
	private void Awake()
	{
		_animation = this.GetComponentInChildren<UISpriteAnimation>();
		_sprite = this.GetComponentInChildren<UISprite>();
		_placeNameLabel = this.GetComponentInChildren<UILabel>();
		// ShowPlaceName and IsShowing go through this instance, so Awake must have run first.
		_instance = this;
		
		NGUITools.SetActive(gameObject, false);
	}

	private void OnEnable()
	{
		// Unity stops coroutines when the object is deactivated, so a banner still in progress is
		// resumed here.
		if (IsShowing)
			StartCoroutine(_coroutine);
	}
	
	public static void ShowPlaceName(string name)
	{
		if (IsShowing)
			return;
		
		NGUITools.SetActive(_instance.gameObject, true);
		
		_instance._coroutine = _instance.ShowPlaceNameCoroutine(name);
		
		_instance.StartCoroutine(_instance._coroutine);
	}
	
	private IEnumerator ShowPlaceNameCoroutine(string name)
	{
		_animation.ResetToBeginning();
		
		_animation.enabled = true;
		
		_placeNameLabel.text = name;
		_placeNameLabel.alpha = 0;
		
		TweenAlpha.Begin(_placeNameLabel.gameObject, 0.25f, 1);
		
		while (_animation.CurrentFrame < 6)
			yield return null;
		
		_animation.enabled = false;
		
		yield return new WaitForSeconds(DelayManager.Instance.LocationNameDisplayDelay);
		
		_animation.enabled = true;
		_animation.CurrentFrame = 7;
		
		TweenAlpha.Begin(_placeNameLabel.gameObject, 0.25f, 0);
		
		while (_animation.isPlaying)
			yield return null;
		
		NGUITools.SetActive(gameObject, false);
		
		// Clearing the field ends IsShowing and lets the next ShowPlaceName start.
		_coroutine = null;
	}
}
