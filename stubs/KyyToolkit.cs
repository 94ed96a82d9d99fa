// Stands in for the maker's older toolkit (KyyGames): id-filtered debug logging, instantiation and NGUI helpers, and its click-delegate button.
using UnityEngine;

namespace KyyGames
{
	/// <summary>Debug logging filtered by id: the game only chooses the ids to log, and logs nothing through it.</summary>
	public static class KyyDebug
	{
		public static void LogNothing() { }
		public static void AddIdToLog(string id) { }
	}
}

public static class KyyExtensions
{
	/// <summary>Copies the prefab under the parent at the given local position and returns the copy's T.</summary>
	public static T Instantiate<T>(GameObject prefab, Transform parent, Vector3 localPosition) where T : Component
	{
		return JalririaExtensions.Instantiate<T>(prefab, parent, localPosition);
	}
}

public static class KyyNGUITools
{
	/// <summary>Moves the scroll view so that the point, local to the scroll view's panel, is at the centre of its clipping area.</summary>
	public static void CenterScrollViewOnLocalPos(this UIScrollView scrollView, Vector3 localPos)
	{
		UIPanel panel = scrollView.panel;
		Vector3[] corners = panel.worldCorners;
		Vector3 centre = panel.transform.InverseTransformPoint((corners[2] + corners[0]) * 0.5f);
		Vector3 offset = localPos - centre;
		scrollView.MoveRelative(new Vector3(-offset.x, -offset.y, 0));
	}

	/// <summary>Puts the widget at the local position, then shifts it back inside the screen: sideways, and also up or down when asked.</summary>
	public static void SetPositionAndClampToScreen(this UIWidget widget, Vector3 localPosition, bool clampVertically = false)
	{
		widget.transform.localPosition = localPosition;
		Camera cam = Camera.main;
		if (cam == null) return;
		Vector3 min = cam.ViewportToWorldPoint(Vector3.zero), max = cam.ViewportToWorldPoint(Vector3.one);
		Vector3[] c = widget.worldCorners;
		float dx = c[0].x < min.x ? min.x - c[0].x : c[2].x > max.x ? max.x - c[2].x : 0;
		float dy = !clampVertically ? 0 : c[0].y < min.y ? min.y - c[0].y : c[2].y > max.y ? max.y - c[2].y : 0;
		widget.transform.position += new Vector3(dx, dy, 0);
	}
}

/// <summary>The older toolkit's click-delegate button; it behaves as JalririaSimpleButton.</summary>
public class KyySimpleButton : JalririaSimpleButton { }
