// Stands in for the maker's older toolkit (KyyGames): id-filtered debug logging, instantiation and NGUI helpers, and its click-delegate button.
using System.Collections.Generic;
using UnityEngine;

namespace KyyGames
{
	/// <summary>Debug logging filtered by id: only messages whose id was added are logged.</summary>
	public static class KyyDebug
	{
		static readonly HashSet<string> ids = new HashSet<string>();

		public static void LogNothing() { ids.Clear(); }
		public static void AddIdToLog(string id) { ids.Add(id); }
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
}

/// <summary>The older toolkit's click-delegate button; it behaves as JalririaSimpleButton.</summary>
public class KyySimpleButton : JalririaSimpleButton { }
