using System;
using UnityEngine;

// The pictures around a shop-like screen: one on each side, shown in landscape, and a name
// board on top. A screen gives its Settings; a picture left null is hidden.
public class BackgroundDecorations : MonoBehaviour
{
	[Serializable]
	public class Settings
	{
		public Texture texLeft;
		public Texture texRight;
		public Texture texNameTop;

		public Settings Clone()
		{
			return (Settings)MemberwiseClone();
		}
	}

	public UITexture left;
	public UITexture right;
	public UITexture nameTop;
	public float revealTime = 0.3f;

	private Settings _settings = new Settings();

	public void Init(Settings settings)
	{
		_settings = settings != null ? settings : new Settings();
		Set(left, _settings.texLeft);
		Set(right, _settings.texRight);
		Set(nameTop, _settings.texNameTop);
	}

	public void Reveal(bool landscape, bool animate = true)
	{
		Show(left, landscape && _settings.texLeft != null, animate);
		Show(right, landscape && _settings.texRight != null, animate);
		Show(nameTop, _settings.texNameTop != null, animate);
	}

	private static void Set(UITexture widget, Texture texture)
	{
		if (widget != null)
		{
			widget.mainTexture = texture;
		}
	}

	private void Show(UITexture widget, bool visible, bool animate)
	{
		if (widget == null)
		{
			return;
		}
		widget.gameObject.SetActive(visible);
		if (visible && animate)
		{
			widget.alpha = 0f;
			TweenAlpha.Begin(widget.gameObject, revealTime, 1f);
		}
	}
}
