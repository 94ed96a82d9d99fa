/*
 * Unity component for a visual effect that arranges its own removal on Awake and may start a
 * screen shake. When lifetime-based destruction is chosen, a DestroyOnTime component is added. A
 * sprite animation on the same object is told whether to destroy itself when done. The shake
 * coroutine waits ShakeDelay, shakes a helper child object with iTween for ShakeDuration and
 * copies its position to each named screen every frame. StopShake resets those screens whether the
 * shake runs out or the effect is destroyed first.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;

public class Effect : MonoBehaviour {

	public Vector3 offset;
	public bool canNotInvert;
	public bool MirrorWhenUsedOnPlayers;
	[SerializeField] bool _destroyAutomatically;
	[SerializeField] float _lifetime;

	public bool DestroyViaAnimation;
	public bool DestroyViaLifetime;
	public bool MarkedAsCanDestroy;

	public Vector3 ShakeStrength = Vector3.zero;
	public List<string> ShakeLayers = new List<string>{"Panel-Scene","Panel-Background"};

    public List<Vector3> points = new List<Vector3>();
	public List<Vector3> targets = new List<Vector3>();
    public List<float> times = new List<float>();
    public List<iTween.EaseType> easings = new List<iTween.EaseType>();

	public bool tweenCharacterColor = false;
	public Color tweenColor;
	public float tweenDuration;
	public bool ShakeScreen;
	public float ShakeDuration;
	public float ShakeDelay;

	public static bool ScreenShakeActive { get; private set; }

	public float AudioDelay;

	public bool DestroyAutomatically 
	{
		get
		{
			// True when either lifetime or animation destruction is selected.
			return DestroyViaLifetime || DestroyViaAnimation;
		}
	}

	public float Lifetime 
	{
		get { return _lifetime; }
		set 
		{ 
			_lifetime = value; 
			// Keeps an already added DestroyOnTime timer in step, so setting Lifetime after Awake
			// still changes when the effect is removed.
			if (destroyOnTime != null)
				destroyOnTime.time = value;
		}
	}

	public DestroyOnTime destroyOnTime;

	public void Awake()
	{
		// A zero or negative Lifetime adds no timer, even with DestroyViaLifetime set.
		if (DestroyViaLifetime && Lifetime > 0)
		{
			destroyOnTime = gameObject.AddComponent<DestroyOnTime>();
			destroyOnTime.time = Lifetime;
		}

		UISpriteAnimation anim = GetComponent<UISpriteAnimation>();

		if (anim != null)
		{
			anim.destroyWhenDone = DestroyViaAnimation;
		}

		sprite = GetComponent<UISprite>();

		if (ShakeScreen)
			StartCoroutine(ScreenShakeCoroutine(this));
	}

	public UISprite sprite;

	GameObject _shakeGo;
	List<Transform> _shakeScreens;

	void OnDestroy()
	{
		StopShake();
	}

	// Puts the shaken screens back and drops the shake object, whether the shake ran out or the effect went first.
	void StopShake()
	{
		// Null once the shake has been cleaned up or was never started, so a second call does
		// nothing.
		if (_shakeScreens == null)
			return;

		foreach (Transform screen in _shakeScreens)
		{
			if (screen != null)
				screen.localPosition = Vector3.zero;
		}

		if (_shakeGo != null)
			Destroy(_shakeGo);

		_shakeGo = null;
		_shakeScreens = null;
		ScreenShakeActive = false;
	}

	IEnumerator ScreenShakeCoroutine(Effect effect)
	{
		// ScreenShakeActive is static, so every effect shares it, and whichever effect runs
		// StopShake clears it.
		ScreenShakeActive = true;
		List<string> layers = effect.ShakeLayers;
		Vector3 strength = effect.ShakeStrength;
		float duration = effect.ShakeDuration;
		float delay = effect.ShakeDelay;

		List<Transform> screens = new List<Transform>();
		// Stored before the first yield, so an OnDestroy during the delay can still reset the
		// screens.
		_shakeScreens = screens;
		
		GameObject shakeGo = NGUITools.AddChild(ScreenHelper.Instance.GetScreen("Panel-CombatEffects"));
		shakeGo.transform.position = Vector3.zero;
		_shakeGo = shakeGo;

		foreach (string layer in layers)
		{
			GameObject screen = ScreenHelper.Instance.GetScreen(layer);
			if (screen != null)
				screens.Add(screen.transform);
		}

		yield return new WaitForSeconds(delay);

		iTween.ShakePosition(shakeGo, strength, duration);
		float runtime = 0;

		// The screens follow the helper object's world position every frame, so they move together
		// with the iTween shake.
		while (runtime < duration)
		{
			runtime += Time.deltaTime;

			foreach (Transform screen in screens)
			{
				screen.transform.position = shakeGo.transform.position;
			}

			yield return null;
		}

		StopShake();
	}

	public bool HasPath
	{
		get { return points.Count > 0; } 
	}
}
