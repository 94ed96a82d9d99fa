/*
 * Darkens or restores the RGB of every UIWidget on a list of transforms, either at once or through
 * a half-second colour tween, and can snap those tweens to their end.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteHighlighter : MonoBehaviour {

	private const float hlAmount = .1f;

	public static void TweenOut(List<Transform> transforms, EventDelegate endDelegate) {
		// loop over the actors
		foreach (Transform t in transforms)
		{
			UIWidget widget = t.GetComponent<UIWidget>();
			
			if (widget != null) {
				// endDelegate is added to each widget's own tween, so it may run once per widget.
				TweenColor tween = TweenColor.Begin(widget.gameObject, 0.5f, SpriteHighlighter.GetHighlightColor(false, widget));
				tween.AddOnFinished(endDelegate);
			}
			
		}
	}
	public static void Highlight(List<Transform> transforms, bool highlight) {

		// loop over the actors
		foreach (Transform t in transforms)
		{
			UIWidget widget = t.GetComponent<UIWidget>();
			if (widget != null) {
				widget.color = SpriteHighlighter.GetHighlightColor(highlight, widget);
			}
		}
	}

	static Color GetHighlightColor(bool toHl, UIWidget widget) {
		Color orig = widget.color;
		// Alpha 1 gives 1 - 0.1 = 0.9, and alpha 0.5 gives 0.8; a label doubles the drop, so 0.9
		// becomes 0.8.
		float divFactor = 1 - (1.0f/orig.a) * hlAmount;
		if(widget is UILabel) divFactor -= (1-divFactor);
		// Multiplying highlights and dividing restores, so the two cancel out only if alpha is
		// unchanged between them.
		if(toHl) {
			return new Color(orig.r*divFactor, orig.g*divFactor, orig.b*divFactor, orig.a);
		}
		else {
			return new Color(orig.r/divFactor, orig.g/divFactor, orig.b/divFactor, orig.a);
		}

	}

	
	public static void ClearTweens(List<Transform> transforms) {
		
		// loop over the actors
		foreach (Transform t in transforms)
		{
			TweenColor tween = t.GetComponent<TweenColor>();
			if (tween != null) {
				// Sampling at 1 jumps to the end colour before the tween is stopped.
				tween.Sample(1.0f, true);
				tween.enabled = false;
			}
		}
	}
}
