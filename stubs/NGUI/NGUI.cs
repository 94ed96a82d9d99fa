// Stand-in for NGUI (Tasharen's UI toolkit, global namespace): widgets keep their state, tweens and sprite animations run over time, grids and tables lay out their children, buttons, listeners and drag-and-drop answer the messages the input sends.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public class BetterList<T> : IEnumerable<T>
{
	public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; i++) yield return buffer[i]; }
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	public T[] buffer = new T[0];
	public int size;
	public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }
	public void Add(T item) { if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2)); buffer[size++] = item; }
	public bool Remove(T item)
	{
		int i = Array.IndexOf(buffer, item, 0, size);
		if (i < 0) return false;
		Array.Copy(buffer, i + 1, buffer, i, --size - i);
		return true;
	}
}

public class UIGeometry
{
	public BetterList<Vector2> uvs = new BetterList<Vector2>();
}

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		public Parameter() {}
		public object value {
			get {
				if (obj == null || string.IsNullOrEmpty(@field)) return obj;
				List<object> owners = new List<object> { obj };
				if (obj is GameObject) owners.AddRange(((GameObject)obj).GetComponents<Component>());
				foreach (object o in owners) {
					FieldInfo f = o.GetType().GetField(@field, Flags);
					if (f != null) return f.GetValue(o);
					PropertyInfo p = o.GetType().GetProperty(@field, Flags);
					if (p != null) return p.GetValue(o, null);
				}
				return null;
			}
		}
	}

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters;
	public bool oneShot;
	[NonSerialized] Callback mCallback;

	public EventDelegate() {}
	// A callback on a component is also kept as target and method name, so that a copied object calls its own component.
	public EventDelegate(Callback call)
	{
		mCallback = call;
		if (call != null && call.Target is MonoBehaviour && !call.Method.Name.Contains("<")) { target = (MonoBehaviour)call.Target; methodName = call.Method.Name; }
	}

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		// Looks for the method on the target and then on every MonoBehaviour of its object; NGUI's
		// EventDelegate looks only on the target's own type.
		List<Component> owners = new List<Component> { target };
		owners.AddRange(target.GetComponents<MonoBehaviour>());
		int count = parameters != null ? parameters.Length : 0;
		foreach (Component c in owners) {
			MethodInfo m = null;
			for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
					if (mi.Name == methodName && (m == null || mi.GetParameters().Length == count)) m = mi;
			if (m == null) continue;
			ParameterInfo[] pi = m.GetParameters();
			object[] args = new object[pi.Length];
			for (int i = 0; i < pi.Length; i++)
				args[i] = parameters != null && i < parameters.Length ? parameters[i].value : null;
			m.Invoke(c, args);
			return true;
		}
		return false;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			// A null entry is dropped from the list here; NGUI's Execute skips it and leaves it in
			// place.
			if (del == null) { list.RemoveAt(i); continue; }
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot) { list.RemoveAt(i); continue; }
			i++;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		EventDelegate del = list == null ? null : list.Find(d => d != null && d.mCallback == callback);
		if (del != null) return del;
		del = new EventDelegate(callback) { oneShot = oneShot };
		Add(list, del, oneShot);
		return del;
	}
	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot = false)
	{
		// The given instance itself goes in the list and keeps a oneShot already set; NGUI adds a
		// new copy of a target-and-method delegate, whose oneShot is just the argument.
		if (list == null || ev == null || list.Contains(ev)) return;
		ev.oneShot = ev.oneShot || oneShot;
		list.Add(ev);
	}
	public static EventDelegate Set(List<EventDelegate> list, Callback callback) { list.Clear(); return Add(list, callback); }
	public static void Set(List<EventDelegate> list, EventDelegate del) { list.Clear(); Add(list, del); }
	public static bool Remove(List<EventDelegate> list, Callback callback) { return list != null && list.RemoveAll(d => d != null && d.mCallback == callback) > 0; }
	/// <summary>
	/// Removes only that same instance, since this stub's EventDelegate keeps reference equality;
	/// NGUI's overrides Equals, so a delegate with the same target and method matches too.
	/// </summary>
	public static bool Remove(List<EventDelegate> list, EventDelegate ev) { return list != null && list.Remove(ev); }
}

public static class NGUIMath
{
	public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
	public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }

	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	// Bounds of the widgets under 'content', in the space of 'relativeTo'.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		// Disabled widgets count here too; NGUI skips widgets whose component is disabled unless
		// asked to consider inactive ones.
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>()) {
			foreach (Vector3 c in w.worldCorners) {
				Vector3 p = relativeTo.InverseTransformPoint(c);
				if (!any) { min = max = p; any = true; continue; }
				min = NGUIMath.Min(min, p);
				max = NGUIMath.Max(max, p);
			}
		}
		if (!any) { Vector3 p = relativeTo.InverseTransformPoint(content.position); return new Bounds(p, Vector3.zero); }
		return new Bounds((min + max) * 0.5f, max - min);
	}

	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { float diff = contentX - areaX; minArea.x -= diff; maxArea.x += diff; }
		if (contentY > areaY) { float diff = contentY - areaY; minArea.y -= diff; maxArea.y += diff; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }
	static readonly Regex Symbol = new Regex(@"\[(-|[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|[0-9a-fA-F]{2}|/?[bisuc]|/?sub|/?sup|url=[^\]]*|/url)\]");

	public static string StripSymbols(string text) { return text == null ? null : Symbol.Replace(text, ""); }

	// Length of the symbol that starts at 'offset', or 0 if none does.
	public static int ParseSymbol(string text, int offset)
	{
		Match m = Symbol.Match(text, offset);
		return m.Success && m.Index == offset ? m.Length : 0;
	}
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state) { SetActive(go, state, true); }
	public static void SetActive(GameObject go, bool state, bool compatibilityMode) { if (go != null) go.SetActive(state); }
	public static void SetActiveChildren(GameObject go, bool state)
	{
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++) SetActive(t.GetChild(i).gameObject, state);
	}

	public static GameObject AddChild(this GameObject parent)
	{
		GameObject go = new GameObject("GameObject");
		Attach(parent, go);
		return go;
	}

	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		Attach(parent, go);
		return go;
	}

	public static T AddChild<T>(this GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		string name = typeof(T).Name;
		go.name = name.StartsWith("UI") ? name.Substring(2) : name;
		return go.AddComponent<T>();
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null) return;
		Transform t = go.transform;
		// Sets only parent, position, rotation and scale; NGUI's AddChild also moves the new
		// object to the parent's layer.
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static T AddWidget<T>(this GameObject go, int depth = int.MaxValue) where T : UIWidget
	{
		if (depth == int.MaxValue) depth = CalculateNextDepth(go);
		T w = AddChild<T>(go);
		w.width = 100;
		w.height = 100;
		w.depth = depth;
		return w;
	}

	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName, int depth = int.MaxValue)
	{
		UISprite sprite = AddWidget<UISprite>(go, depth);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, w.depth);
		return depth + 1;
	}

	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null) {
			foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true)) p.depth += adjustment;
			return 1;
		}
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) w.depth += adjustment;
		return 2;
	}

	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		return comp != null ? comp : go.AddComponent<T>();
	}

	public static T FindInParents<T>(GameObject go) where T : Component { return go == null ? null : FindInParents<T>(go.transform); }
	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static void Destroy(UnityEngine.Object obj)
	{
		if (obj == null) return;
		if (obj is GameObject) ((GameObject)obj).transform.parent = null;
		UnityEngine.Object.Destroy(obj);
	}

	public static void MarkParentAsChanged(GameObject go)
	{
		foreach (UIRect rect in go.GetComponentsInChildren<UIRect>()) rect.ParentHasChanged();
	}

	// Corners of the camera's view (bottom-left, top-left, top-right, bottom-right) in world space.
	public static Vector3[] GetWorldCorners(Camera cam) { return GetWorldCorners(cam, 0f); }
	public static Vector3[] GetWorldCorners(Camera cam, float depth)
	{
		float w = Screen.width, h = Screen.height;
		return new Vector3[] {
			cam.ScreenToWorldPoint(new Vector3(0f, 0f, depth)), cam.ScreenToWorldPoint(new Vector3(0f, h, depth)),
			cam.ScreenToWorldPoint(new Vector3(w, h, depth)), cam.ScreenToWorldPoint(new Vector3(w, 0f, depth)) };
	}

	// This build has no audio output: the request is taken and nothing is heard.
	public static AudioSource PlaySound(AudioClip clip, float volume = 1f, float pitch = 1f) { return null; }
}

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
		public AnchorPoint() {}
		public AnchorPoint(float relative) { this.relative = relative; }
		public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
		public void Set(Transform target, float relative, float absolute) { this.target = target; Set(relative, absolute); }
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public Transform cachedTransform { get { return transform; } }
	public bool isAnchored { get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; } }
	public abstract float alpha { get; set; }
	public abstract Vector3[] localCorners { get; }
	public Vector3[] worldCorners { get { Vector3[] c = localCorners; for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]); return c; } }

	// Mid-points of the left, top, right and bottom edges in the space of 'relativeTo'.
	public Vector3[] GetSides(Transform relativeTo)
	{
		Vector3[] c = worldCorners;
		Vector3[] s = { (c[0] + c[1]) * 0.5f, (c[1] + c[2]) * 0.5f, (c[2] + c[3]) * 0.5f, (c[3] + c[0]) * 0.5f };
		if (relativeTo != null) for (int i = 0; i < 4; i++) s[i] = relativeTo.InverseTransformPoint(s[i]);
		return s;
	}

	protected static Vector3[] SidesOf(Transform target, Transform relativeTo)
	{
		UIRect rect = target.GetComponent<UIRect>();
		if (rect != null) return rect.GetSides(relativeTo);
		Camera cam = target.GetComponent<Camera>();
		if (cam != null) {
			Vector3[] c = NGUITools.GetWorldCorners(cam);
			Vector3[] s = { (c[0] + c[1]) * 0.5f, (c[1] + c[2]) * 0.5f, (c[2] + c[3]) * 0.5f, (c[3] + c[0]) * 0.5f };
			if (relativeTo != null) for (int i = 0; i < 4; i++) s[i] = relativeTo.InverseTransformPoint(s[i]);
			return s;
		}
		Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
		return new Vector3[] { p, p, p, p };
	}

	public virtual void ParentHasChanged() {}
	public void UpdateAnchors() { if (isAnchored) OnAnchor(); }
	public void ResetAndUpdateAnchors() { UpdateAnchors(); }
	protected virtual void OnAnchor() {}
	public void Update() { UpdateAnchors(); }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	/// <summary>
	/// A plain field here, so changing pivot moves the rectangle around the transform; NGUI's pivot
	/// setter shifts the transform so the rectangle stays where it was.
	/// </summary>
	public Pivot pivot = Pivot.Center;
	/// <summary>
	/// Plain fields that keep any value; NGUI's width and height setters raise too small a value to
	/// the widget's minimum size.
	/// </summary>
	public int width = 100;
	public int height = 100;
	public int depth;
	public bool autoResizeBoxCollider;
	public UIGeometry geometry = new UIGeometry();
	public UIDrawCall drawCall;

	public override float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(pivot); } }
	public Vector2 localSize { get { return new Vector2(width, height); } }
	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

	public override Vector3[] localCorners {
		get {
			Vector2 po = pivotOffset;
			float x0 = -po.x * width, y0 = -po.y * height, x1 = x0 + width, y1 = y0 + height;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}
	public Vector3 localCenter { get { Vector3[] c = localCorners; return Vector3.Lerp(c[0], c[2], 0.5f); } }
	public Vector3 worldCenter { get { return transform.TransformPoint(localCenter); } }

	public Bounds CalculateBounds(Transform relativeParent)
	{
		Vector3[] c = relativeParent == null ? localCorners : worldCorners;
		if (relativeParent != null) for (int i = 0; i < 4; i++) c[i] = relativeParent.InverseTransformPoint(c[i]);
		Vector3 min = c[0], max = c[0];
		for (int i = 1; i < 4; i++) { min = NGUIMath.Min(min, c[i]); max = NGUIMath.Max(max, c[i]); }
		return new Bounds((min + max) * 0.5f, max - min);
	}

	public void SetDimensions(int w, int h) { width = w; height = h; if (autoResizeBoxCollider) ResizeCollider(); }

	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		box.center = localCenter;
		box.size = new Vector3(width, height, 0f);
	}

	public virtual void MakePixelPerfect()
	{
		// Only the position is rounded here; NGUI's widget also sets the local scale to 1, keeping
		// the sign of x and y.
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
	}

	/// <summary>
	/// Only finds a panel above the widget, giving null when there is none; NGUI's CreatePanel adds
	/// a panel when none is found.
	/// </summary>
	public UIPanel CreatePanel() { return panel; }

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
		UpdateAnchors();
	}

	protected override void OnAnchor()
	{
		Transform parent = transform.parent;
		Vector3 pos = transform.localPosition;
		Vector2 po = pivotOffset;
		float lt = pos.x - po.x * width, bt = pos.y - po.y * height;
		float rt = lt + width, tt = bt + height;
		if (leftAnchor.target != null) { Vector3[] s = SidesOf(leftAnchor.target, parent); lt = Mathf.Lerp(s[0].x, s[2].x, leftAnchor.relative) + leftAnchor.absolute; }
		if (rightAnchor.target != null) { Vector3[] s = SidesOf(rightAnchor.target, parent); rt = Mathf.Lerp(s[0].x, s[2].x, rightAnchor.relative) + rightAnchor.absolute; }
		if (bottomAnchor.target != null) { Vector3[] s = SidesOf(bottomAnchor.target, parent); bt = Mathf.Lerp(s[3].y, s[1].y, bottomAnchor.relative) + bottomAnchor.absolute; }
		if (topAnchor.target != null) { Vector3[] s = SidesOf(topAnchor.target, parent); tt = Mathf.Lerp(s[3].y, s[1].y, topAnchor.relative) + topAnchor.absolute; }
		width = Mathf.Max(2, Mathf.RoundToInt(rt - lt));
		height = Mathf.Max(2, Mathf.RoundToInt(tt - bt));
		transform.localPosition = new Vector3(Mathf.Lerp(lt, rt, po.x), Mathf.Lerp(bt, tt, po.y), pos.z);
		if (autoResizeBoxCollider) ResizeCollider();
	}

	protected virtual void Start() { UpdateAnchors(); if (autoResizeBoxCollider) ResizeCollider(); }
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	public Type type = Type.Simple;
	public FillDirection fillDirection = FillDirection.Radial360;
	public float fillAmount = 1f;
	public bool invert;
	public Flip flip = Flip.Nothing;
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;

	public UISpriteData GetAtlasSprite() { return atlas != null ? atlas.GetSprite(spriteName) : null; }

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sp = GetAtlasSprite();
		// A sprite listed without its size leaves the widget's size as it is.
		if (sp == null || sp.width <= 0 || sp.height <= 0 || (type != Type.Simple && type != Type.Filled)) return;
		// Only Simple and Filled sprites are resized here, with no atlas pixel size applied; NGUI
		// also resizes a sliced or tiled sprite that has no border and scales by the atlas's pixel
		// size.
		width = sp.width + sp.paddingLeft + sp.paddingRight;
		height = sp.height + sp.paddingTop + sp.paddingBottom;
	}
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
	static readonly Regex Url = new Regex(@"\[url=([^\]]*)\]");

	public string text = "";
	public int fontSize = 16;
	public int spacingY;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
	public int maxLineCount;

	// No font is drawn here, so a glyph is taken as half the font size wide and a line as the font size tall.
	public Vector2 printedSize {
		get {
			float glyph = fontSize * 0.5f;
			int perLine = overflowMethod == Overflow.ResizeFreely ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt(width / glyph));
			int lines = 0, longest = 0;
			foreach (string line in (NGUIText.StripSymbols(text) ?? "").Split('\n')) {
				int wrapped = line.Length == 0 ? 1 : (line.Length + perLine - 1) / perLine;
				lines += wrapped;
				longest = Mathf.Max(longest, Mathf.Min(line.Length, perLine));
			}
			if (maxLineCount > 0) lines = Mathf.Min(lines, maxLineCount);
			return new Vector2(longest * glyph, lines * (fontSize + spacingY) - spacingY);
		}
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Vector2 size = printedSize;
		if (overflowMethod == Overflow.ResizeFreely) width = Mathf.CeilToInt(size.x);
		if (overflowMethod == Overflow.ResizeFreely || overflowMethod == Overflow.ResizeHeight) height = Mathf.CeilToInt(size.y);
	}

	// Without a laid-out font the position cannot pick between links; the label's first link is the one under it.
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Match m = Url.Match(text ?? "");
		return m.Success ? m.Groups[1].Value : null;
	}
}

public class UIDrawCall : MonoBehaviour
{
	public int renderQueue = 3000;
	public Material dynamicMaterial;
	public int finalRenderQueue { get { return renderQueue; } }
}

public class UIPanel : UIRect
{
	public int depth;
	public float mAlpha = 1f;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;
	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	/// <summary>
	/// Clipping is inferred from a positive clip size here; NGUI's panel has a separate clipping
	/// mode and ignores the clip size when that mode is None.
	/// </summary>
	public bool hasClipping { get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; } }
	public Vector2 GetViewSize() { return hasClipping ? new Vector2(baseClipRegion.z, baseClipRegion.w) : new Vector2(Screen.width, Screen.height); }
	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }
	public Vector4 finalClipRegion { get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); } }

	public override Vector3[] localCorners {
		get {
			if (!hasClipping) {
				Camera cam = Camera.main;
				// Without clipping the corners come from Camera.main here; NGUI's panel takes them
				// from the camera that draws its layer.
				Vector3[] c = cam != null ? NGUITools.GetWorldCorners(cam) : new Vector3[4];
				for (int i = 0; i < 4; i++) c[i] = transform.InverseTransformPoint(c[i]);
				return c;
			}
			Vector4 r = finalClipRegion;
			float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector3[] c = localCorners;
		return NGUIMath.ConstrainRect(min, max, new Vector2(c[0].x, c[0].y), new Vector2(c[2].x, c[2].y));
	}

}

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// A new list of the roots found in the scene on each call; NGUI keeps one static list that
	/// roots join when enabled and leave when disabled.
	/// </summary>
	public static List<UIRoot> list { get { return new List<UIRoot>(FindObjectsOfType<UIRoot>()); } }
	public int manualHeight = 720;
	/// <summary>
	/// Always manualHeight here; NGUI's root works its active height out from its scaling style,
	/// which can follow the screen height within set limits.
	/// </summary>
	public int activeHeight { get { return manualHeight; } }
}

[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x, y, width, height;
	public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name) { return string.IsNullOrEmpty(name) ? null : spriteList.Find(s => s.name == name); }
	// Nothing is drawn in this build, so there are no cached draw calls to rebuild.
	public void MarkAsChanged() {}
}

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = "";
	public bool loop = true;
	public bool snap = true;
	public bool destroyWhenDone;

	UISprite mSprite;
	float mDelta;
	int mIndex;
	bool mActive = true;
	bool mReversed;
	string mBuiltPrefix;
	UIAtlas mBuiltAtlas;
	List<string> mSpriteNames = new List<string>();

	public int frames { get { RebuildIfChanged(); return mSpriteNames.Count; } }
	public bool isPlaying { get { return enabled && mActive; } }
	// Goes back to the first frame and names its sprite (the frames are named from "1" on).
	public string backToFirst {
		get { RebuildIfChanged(); mIndex = 0; mDelta = 0f; return mSpriteNames.Count > 0 ? mSpriteNames[0] : namePrefix + "1"; }
	}
	public int CurrentFrame {
		get { return mIndex; }
		set { RebuildIfChanged(); mIndex = Mathf.Clamp(value, 0, Mathf.Max(0, mSpriteNames.Count - 1)); mDelta = 0f; ShowFrame(); }
	}

	protected virtual void Start() { RebuildSpriteList(); }

	protected virtual void Update()
	{
		RebuildIfChanged();
		if (!mActive) return;
		if (mSpriteNames.Count < 2) { if (!loop) Finish(); return; }
		if (framesPerSecond <= 0) return;
		// Steps by scaled Time.deltaTime, so the time scale slows or stops it; NGUI's sprite
		// animation steps by real time by default.
		mDelta += Mathf.Min(1f, Time.deltaTime);
		float rate = 1f / framesPerSecond;
		while (rate < mDelta && mActive) {
			mDelta -= rate;
			if (++mIndex >= mSpriteNames.Count) {
				mIndex = 0;
				if (!loop) { mIndex = mSpriteNames.Count - 1; Finish(); break; }
			}
			ShowFrame();
		}
	}

	void Finish()
	{
		mActive = false;
		if (destroyWhenDone) Destroy(gameObject);
	}

	void ShowFrame()
	{
		if (mSprite == null || mIndex >= mSpriteNames.Count) return;
		mSprite.spriteName = mSpriteNames[mIndex];
		if (snap) mSprite.MakePixelPerfect();
	}

	void RebuildIfChanged()
	{
		if (mSprite == null || mBuiltPrefix != namePrefix || mBuiltAtlas != mSprite.atlas) RebuildSpriteList();
	}

	public void RebuildSpriteList()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		mSpriteNames.Clear();
		mBuiltPrefix = namePrefix;
		mBuiltAtlas = mSprite != null ? mSprite.atlas : null;
		if (mBuiltAtlas == null) return;
		foreach (UISpriteData s in mBuiltAtlas.spriteList)
			if (string.IsNullOrEmpty(namePrefix) || s.name.StartsWith(namePrefix)) mSpriteNames.Add(s.name);
		mSpriteNames.Sort();
		if (mReversed) mSpriteNames.Reverse();
	}

	public void Play() { mActive = true; }

	public void ResetToBeginning()
	{
		RebuildIfChanged();
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		ShowFrame();
	}

	// Plays the frames in the other order from the start.
	public void ResetAndReverse()
	{
		mReversed = !mReversed;
		RebuildSpriteList();
		ResetToBeginning();
	}
}

public class UIWidgetContainer : MonoBehaviour {}

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public FillDirection fillDirection = FillDirection.LeftToRight;
	public int numberOfSteps;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public float mValue = 1f;

	public float value {
		get { return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
		set {
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			ForceUpdate();
			if (current == null) {
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	public bool isHorizontal { get { return fillDirection == FillDirection.LeftToRight || fillDirection == FillDirection.RightToLeft; } }
	public bool isInverted { get { return fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom; } }

	// Shows the value: a filled foreground sprite fills to it, the thumb moves along the background.
	public virtual void ForceUpdate()
	{
		float v = value;
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		// Only a Filled foreground shows the value here, keeping its own fill direction; NGUI also
		// sets a horizontal or vertical fill to match the bar and crops any other foreground to
		// the value.
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) {
			sprite.fillAmount = v;
			sprite.invert = isInverted;
		}
		UIWidget track = backgroundWidget != null ? backgroundWidget : foregroundWidget;
		if (thumb != null && track != null) {
			Vector3[] c = track.worldCorners;
			float f = isInverted ? 1f - v : v;
			thumb.position = isHorizontal ? Vector3.Lerp(Vector3.Lerp(c[0], c[1], 0.5f), Vector3.Lerp(c[3], c[2], 0.5f), f)
				: Vector3.Lerp(Vector3.Lerp(c[0], c[3], 0.5f), Vector3.Lerp(c[1], c[2], 0.5f), f);
		}
	}

	protected virtual void Start() { ForceUpdate(); }
}

public class UISlider : UIProgressBar
{
	// Arrow keys step the selected slider along its direction.
	protected virtual void OnKey(KeyCode key)
	{
		if (!enabled) return;
		float step = numberOfSteps > 1 ? 1f / (numberOfSteps - 1) : 0.125f;
		KeyCode less = isHorizontal ? KeyCode.LeftArrow : KeyCode.DownArrow, more = isHorizontal ? KeyCode.RightArrow : KeyCode.UpArrow;
		if (isInverted) { KeyCode k = less; less = more; more = k; }
		if (key == less) value = mValue - step;
		else if (key == more) value = mValue + step;
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public string defaultText;
	public int characterLimit;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public string mValue = "";
	public bool isSelected;

	public string value {
		get { return mValue; }
		set {
			string val = value ?? "";
			if (characterLimit > 0 && val.Length > characterLimit) val = val.Substring(0, characterLimit);
			if (mValue == val) return;
			mValue = val;
			UpdateLabel();
			UIInput before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? defaultText : mValue;
	}

	protected virtual void Start()
	{
		if (label == null) return;
		if (defaultText == null) defaultText = label.text;
		UpdateLabel();
	}

	/// <summary>
	/// Selecting only sets the flag; NGUI's input then takes typed text or opens the touch
	/// keyboard, while here text changes only through value.
	/// </summary>
	protected virtual void OnSelect(bool selected) { isSelected = selected; }
}

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.gray;
	public float duration = 0.2f;

	protected Color mDefaultColor;
	protected bool mInitDone;
	protected State mState = State.Normal;
	protected UIWidget mWidget;

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		// Only a UIWidget on the target is tinted here; NGUI's button color also tints a
		// renderer's material or a light when the target has no widget.
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	public virtual void SetState(State state, bool instant)
	{
		Init();
		mState = state;
		Color c = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
		if (mWidget == null) return;
		TweenColor tc = TweenColor.Begin(tweenTarget, instant ? 0f : duration, c);
		if (instant) tc.enabled = false;
	}

	protected virtual void Start() { Init(); }
	protected virtual void OnHover(bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false); }
	protected virtual void OnPress(bool isPressed) { if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false); }
}

/// <summary>
/// Tints and calls onClick only; NGUI's UIButton can also swap to a hover, pressed or disabled
/// sprite.
/// </summary>
public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	public override bool isEnabled {
		get {
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			// A button with no collider counts as enabled here; NGUI's UIButton needs an enabled
			// 3D or 2D collider to count as enabled.
			return col == null || col.enabled;
		}
		set {
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);
	public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

	public object parameter;
	public VoidDelegate onSubmit, onClick, onDoubleClick, onDragStart, onDragEnd;
	public BoolDelegate onHover, onPress, onSelect;
	public FloatDelegate onScroll;
	public VectorDelegate onDrag;
	public ObjectDelegate onDrop;
	public KeyCodeDelegate onKey;

	void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }
	void OnKey(KeyCode key) { if (onKey != null) onKey(gameObject, key); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

public class UIPlaySound : MonoBehaviour
{
	/// <summary>
	/// The OnEnable and OnDisable triggers never fire here, as there are no enable or disable
	/// handlers; NGUI's plays the sound on those events.
	/// </summary>
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, Custom, OnEnable, OnDisable }

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	public void Play() { NGUITools.PlaySound(audioClip, volume, pitch); }
	protected virtual void OnClick() { if (trigger == Trigger.OnClick) Play(); }
	protected virtual void OnPress(bool isPressed) { if (trigger == (isPressed ? Trigger.OnPress : Trigger.OnRelease)) Play(); }
	protected virtual void OnHover(bool isOver) { if (trigger == (isOver ? Trigger.OnMouseOver : Trigger.OnMouseOut)) Play(); }
}

public class UIDragDropItem : MonoBehaviour
{
	public bool cloneOnDrag;
	public bool interactable = true;

	protected bool mPressed;
	protected bool mDragging;
	protected Transform mParent;
	UIDragDropItem mClone;

	protected virtual void OnPress(bool isPressed) { mPressed = isPressed; }

	protected virtual void OnDragStart()
	{
		if (!enabled || !interactable || mDragging) return;
		StartDragging();
	}

	public virtual UIDragDropItem StartDragging()
	{
		if (!interactable || mDragging) return null;
		if (!cloneOnDrag) {
			mDragging = true;
			OnDragDropStart();
			return this;
		}
		// The copy is what moves; the rest of the drag is handed on to it.
		GameObject clone = NGUITools.AddChild(transform.parent.gameObject, gameObject);
		clone.transform.localPosition = transform.localPosition;
		clone.transform.localScale = transform.localScale;
		UIDragDropItem item = (UIDragDropItem)clone.GetComponent(GetType());
		item.mPressed = true;
		item.mDragging = true;
		item.OnDragDropStart();
		mClone = item;
		mPressed = false;
		return item;
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (mClone != null) { mClone.gameObject.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver); return; }
		if (!mDragging || !enabled) return;
		OnDragDropMove(delta);
	}

	// The surface is what the pointer is over when the drag ends, as the UI camera reports it.
	protected virtual void OnDragEnd()
	{
		if (mClone != null) {
			UIDragDropItem clone = mClone;
			mClone = null;
			clone.gameObject.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
			return;
		}
		if (!mDragging || !enabled) return;
		StopDragging(UICamera.hoveredObject);
	}

	public virtual void StopDragging(GameObject go)
	{
		if (!mDragging) return;
		mDragging = false;
		mPressed = false;
		OnDragDropRelease(go);
	}

	protected virtual void OnDragDropStart()
	{
		mParent = transform.parent;
		Collider col = GetComponent<Collider>();
		if (col != null) col.enabled = false;
	}

	protected virtual void OnDragDropMove(Vector2 delta) { transform.localPosition += new Vector3(delta.x, delta.y, 0f); }

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		if (cloneOnDrag) { NGUITools.Destroy(gameObject); return; }
		Collider col = GetComponent<Collider>();
		if (col != null) col.enabled = true;
		// The item always goes back to the parent it had when the drag began; NGUI's item moves
		// under a UIDragDropContainer found above the drop surface, when there is one.
		if (mParent != null && transform.parent != mParent) transform.parent = mParent;
		NGUITools.MarkParentAsChanged(gameObject);
		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd() {}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	UIPanel mPanel;
	bool mIgnoreCallbacks;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
	public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	public bool canMoveVertically { get { return movement != Movement.Horizontal; } }
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	protected virtual void Start()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		UpdateScrollbars(true);
	}

	// Moves the content and shifts the clip region the other way, so that the panel shows other content.
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		Vector2 co = panel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		panel.clipOffset = co;
		UpdateScrollbars(false);
	}

	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		if (panel == null) return false;
		Bounds b = bounds;
		Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
		if (!horizontal || !canMoveHorizontally) constraint.x = 0f;
		if (!vertical || !canMoveVertically) constraint.y = 0f;
		if (constraint.magnitude <= 0.3f) return false;
		// The move is immediate whatever instant says; NGUI's scroll view, when not instant and
		// with its default momentum-and-spring drag effect, springs there with SpringPanel.
		MoveRelative(constraint);
		return true;
	}

	// Puts the content at the place named by the drag amounts: 0 shows its left/top edge, 1 its right/bottom edge.
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;
		Bounds b = bounds;
		Vector3[] c = panel.localCorners;
		Vector3 move = Vector3.zero;
		if (canMoveHorizontally) {
			float spare = Mathf.Max(0f, b.size.x - (c[2].x - c[0].x));
			move.x = (c[0].x + x * spare) - b.min.x;
		}
		if (canMoveVertically) {
			float spare = Mathf.Max(0f, b.size.y - (c[2].y - c[0].y));
			move.y = (c[2].y - y * spare) - b.max.y;
		}
		mIgnoreCallbacks = !updateScrollbars;
		MoveRelative(-move);
		mIgnoreCallbacks = false;
	}

	public void ResetPosition()
	{
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, true);
	}

	/// <summary>
	/// Always goes back to the content pivot here; NGUI's UpdatePosition keeps the place shown by
	/// the scroll bars, when there are any.
	/// </summary>
	public void UpdatePosition() { ResetPosition(); }

	public void UpdateScrollbars() { UpdateScrollbars(true); }
	public virtual void UpdateScrollbars(bool recalculateBounds)
	{
		if (panel == null || mIgnoreCallbacks) return;
		Bounds b = bounds;
		Vector3[] c = panel.localCorners;
		mIgnoreCallbacks = true;
		if (horizontalScrollBar != null) {
			float spare = b.size.x - (c[2].x - c[0].x);
			horizontalScrollBar.value = spare > 0f ? Mathf.Clamp01((c[0].x - b.min.x) / spare) : 0f;
		}
		if (verticalScrollBar != null) {
			float spare = b.size.y - (c[2].y - c[0].y);
			verticalScrollBar.value = spare > 0f ? Mathf.Clamp01((b.max.y - c[2].y) / spare) : 0f;
		}
		mIgnoreCallbacks = false;
	}

	public void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		mIgnoreCallbacks = true;
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
		mIgnoreCallbacks = false;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected virtual void Start() { if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject); }
	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView == null || !enabled) return;
		// The content moves by the raw drag delta, with no momentum after release; NGUI's
		// UIDragScrollView hands the press and drag to the scroll view, which keeps momentum and
		// springs back.
		scrollView.MoveRelative(new Vector3(scrollView.canMoveHorizontally ? delta.x : 0f, scrollView.canMoveVertically ? delta.y : 0f));
	}
	protected virtual void OnDragEnd() { if (scrollView != null && scrollView.restrictWithinPanel) scrollView.RestrictWithinBounds(false); }
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;
	UIScrollView mDrag;

	protected virtual void Update()
	{
		if (mDrag == null) mDrag = GetComponent<UIScrollView>();
		Vector3 before = transform.localPosition;
		// Eases by scaled Time.deltaTime; NGUI's spring panel uses real time by default.
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.deltaTime));
		if ((after - target).magnitude < 0.1f) after = target;
		if (mDrag != null) mDrag.MoveRelative(after - before);
		else transform.localPosition = after;
		if (after != target) return;
		enabled = false;
		if (onFinished != null) onFinished();
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = NGUITools.AddMissingComponent<SpringPanel>(go);
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;
	GameObject mCenteredObject;
	UIScrollView mScrollView;

	public GameObject centeredObject { get { return mCenteredObject; } }

	protected virtual void Start() { Recenter(); }

	UIScrollView scrollView { get { if (mScrollView == null) mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject); return mScrollView; } }

	// Centres on the child nearest the middle of the scroll view's clip region.
	public void Recenter()
	{
		if (scrollView == null || scrollView.panel == null) return;
		Vector3[] c = scrollView.panel.worldCorners;
		Vector3 center = (c[0] + c[2]) * 0.5f;
		Transform closest = null;
		float best = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - center).magnitude;
			if (d < best) { best = d; closest = t; }
		}
		if (closest != null) CenterOn(closest);
	}

	public void CenterOn(Transform target)
	{
		if (scrollView == null || scrollView.panel == null || target == null) return;
		Transform panelTrans = scrollView.panel.cachedTransform;
		Vector3[] c = scrollView.panel.worldCorners;
		Vector3 offset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint((c[0] + c[2]) * 0.5f);
		if (!scrollView.canMoveHorizontally) offset.x = 0f;
		if (!scrollView.canMoveVertically) offset.y = 0f;
		offset.z = 0f;
		mCenteredObject = target.gameObject;
		// The jump is immediate here; NGUI's UICenterOnChild springs the panel there with
		// SpringPanel at its springStrength.
		scrollView.MoveRelative(-offset);
		if (onCenter != null) onCenter(mCenteredObject);
	}
}

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();
	public enum Arrangement { Horizontal, Vertical, CellSnap }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;
	protected bool mReposition;

	public List<Transform> GetChildList() { return ChildList(transform, hideInactive, sorting, onCustomSort); }

	// The children a grid or a table lays out, in their sorted order.
	internal static List<Transform> ChildList(Transform parent, bool hideInactive, Sorting sorting, Comparison<Transform> onCustomSort)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++) {
			Transform t = parent.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	protected virtual void Start() { Reposition(); }
	protected virtual void Update() { if (mReposition) Reposition(); }

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0, maxX = 0, maxY = 0;
		foreach (Transform t in list) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Vertical ? new Vector3(cellWidth * y, -cellHeight * x, z) : new Vector3(cellWidth * x, -cellHeight * y, z);
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
		if (pivot != UIWidget.Pivot.TopLeft) {
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			int cols = arrangement == Arrangement.Vertical ? maxY : maxX, rows = arrangement == Arrangement.Vertical ? maxX : maxY;
			float fx = Mathf.Lerp(0f, cols * cellWidth, po.x), fy = Mathf.Lerp(-rows * cellHeight, 0f, po.y);
			foreach (Transform t in list) t.localPosition -= new Vector3(fx, fy, 0f);
		}
		if (onReposition != null) onReposition();
	}
}

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();
	public enum Direction { Down, Up }

	public int columns;
	public Direction direction = Direction.Down;
	public UIGrid.Sorting sorting = UIGrid.Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;
	protected bool mReposition;

	public List<Transform> GetChildList() { return UIGrid.ChildList(transform, hideInactive, sorting, onCustomSort); }

	protected virtual void Start() { Reposition(); }
	protected virtual void Update() { if (mReposition) Reposition(); }

	// Rows and columns sized by the widgets each child holds.
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		if (children.Count == 0) { if (onReposition != null) onReposition(); return; }
		int cols = columns > 0 ? columns : children.Count;
		int rows = (children.Count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[children.Count];
		float[] colWidth = new float[cols], rowHeight = new float[rows];
		for (int i = 0; i < children.Count; i++) {
			// Bounds are in each child's own space and not scaled by its localScale here; NGUI's
			// table scales them, so a scaled child gets a cell of its drawn size.
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		float yOffset = 0f;
		for (int r = 0; r < rows; r++) {
			float xOffset = 0f;
			for (int c = 0; c < cols && r * cols + c < children.Count; c++) {
				int i = r * cols + c;
				Bounds b = bounds[i];
				Transform t = children[i];
				float y = direction == Direction.Down ? -yOffset - b.max.y - padding.y : yOffset - b.min.y + padding.y;
				t.localPosition = new Vector3(xOffset - b.min.x + padding.x, y, t.localPosition.z);
				xOffset += colWidth[c] + padding.x * 2f;
			}
			yOffset += rowHeight[r] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}

public class TypewriterEffect : MonoBehaviour
{
	public static TypewriterEffect current;

	public int charsPerSecond = 20;
	public float delayOnPeriod;
	public float delayOnNewLine;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UILabel mLabel;
	string mFullText = "";
	string mShown;
	int mCurrentOffset;
	float mNextChar;
	bool mReset = true;
	bool mActive;

	public void ResetToBeginning()
	{
		Finish();
		mReset = true;
		mActive = true;
	}

	// Shows the whole text at once and reports the end.
	public void Finish()
	{
		if (!mActive) return;
		mActive = false;
		if (!mReset && mLabel != null) {
			mCurrentOffset = mFullText.Length;
			mLabel.text = mShown = mFullText;
		}
		Done();
	}

	void Done()
	{
		TypewriterEffect before = current;
		current = this;
		EventDelegate.Execute(onFinished);
		current = before;
	}

	protected virtual void OnEnable() { mReset = true; mActive = true; }

	protected virtual void Update()
	{
		if (!mActive) return;
		if (mLabel == null) mLabel = GetComponent<UILabel>();
		if (mLabel == null) { mActive = false; return; }
		// Text set from outside while typing starts the typing over.
		if (mReset || mLabel.text != mShown) {
			mReset = false;
			mCurrentOffset = 0;
			mNextChar = 0f;
			mFullText = mLabel.text ?? "";
		}
		// Counts scaled Time.deltaTime, so the time scale affects typing; NGUI's typewriter times
		// characters by real time.
		mNextChar -= Time.deltaTime;
		while (mCurrentOffset < mFullText.Length && mNextChar <= 0f) {
			int symbol;
			while ((symbol = NGUIText.ParseSymbol(mFullText, mCurrentOffset)) > 0) mCurrentOffset += symbol;
			if (mCurrentOffset >= mFullText.Length) break;
			char ch = mFullText[mCurrentOffset++];
			float delay = 1f / Mathf.Max(1, charsPerSecond);
			// The pause is the larger of the two delays here; NGUI's typewriter adds the extra
			// delay to the character delay, and for . ! ? only when the mark ends the text or is
			// followed by a space.
			if (ch == '\n') delay = Mathf.Max(delay, delayOnNewLine);
			else if (ch == '.' || ch == '!' || ch == '?') delay = Mathf.Max(delay, delayOnPeriod);
			mNextChar += delay;
		}
		mLabel.text = mShown = mFullText.Substring(0, Mathf.Min(mCurrentOffset, mFullText.Length));
		if (mCurrentOffset < mFullText.Length) return;
		mActive = false;
		Done();
	}
}

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool steeperCurves;
	public float delay;
	public float duration = 1f;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	bool mStarted;
	float mDelayLeft;
	float mDuration;
	float mAmountPerDelta = 1000f;
	float mFactor;

	public float amountPerDelta {
		get {
			if (duration == 0f) return 1000f;
			if (mDuration != duration) {
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	protected virtual void Start() { Update(); }

	protected virtual void Update()
	{
		if (!mStarted) { mStarted = true; mDelayLeft = delay; }
		if (mDelayLeft > 0f) { mDelayLeft -= Time.deltaTime; return; }
		// Advances by scaled Time.deltaTime; NGUI's tweener has ignoreTimeScale, on by default,
		// and then advances by real time.
		mFactor += amountPerDelta * Time.deltaTime;
		if (style == Style.Loop) {
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
		}
		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f)) {
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (current == this) return;
			UITweener before = current;
			current = this;
			List<EventDelegate> done = onFinished;
			onFinished = new List<EventDelegate>();
			EventDelegate.Execute(done);
			foreach (EventDelegate ed in done) if (ed != null && !ed.oneShot) EventDelegate.Add(onFinished, ed, ed.oneShot);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			current = before;
		} else Sample(mFactor, false);
	}

	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		// steeperCurves changes only EaseIn and EaseOut here; NGUI's EaseInOut has a steeper form
		// too, and NGUI then passes the value through the tween's animationCurve, which this stub
		// lacks.
		if (method == Method.EaseIn) { val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val)); if (steeperCurves) val *= val; }
		else if (method == Method.EaseOut) { val = Mathf.Sin(0.5f * Mathf.PI * val); if (steeperCurves) { val = 1f - val; val = 1f - val * val; } }
		else if (method == Method.EaseInOut) { val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI); }
		else if (method == Method.BounceIn) val = BounceLogic(val);
		else if (method == Method.BounceOut) val = 1f - BounceLogic(1f - val);
		OnUpdate(val, isFinished);
	}

	static float BounceLogic(float val)
	{
		if (val < 0.363636f) return 7.5685f * val * val;
		if (val < 0.727272f) { val -= 0.545454f; return 7.5625f * val * val + 0.75f; }
		if (val < 0.90909f) { val -= 0.818181f; return 7.5625f * val * val + 0.9375f; }
		val -= 0.9545454f;
		return 7.5625f * val * val + 0.984375f;
	}

	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
		Update();
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = null;
		foreach (T t in go.GetComponents<T>()) if (t.tweenGroup == 0) { comp = t; break; }
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	UIRect mRect;

	public float value {
		get { Cache(); return mRect != null ? mRect.alpha : 1f; }
		set { Cache(); if (mRect != null) mRect.alpha = value; }
	}

	void Cache()
	{
		if (mRect != null) return;
		mRect = GetComponent<UIRect>();
		// Only UIRects fade here; NGUI's TweenAlpha also fades a SpriteRenderer or a renderer's
		// material on the object before looking to children.
		if (mRect == null) mRect = GetComponentInChildren<UIRect>();
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	UIWidget mWidget;

	public Color value {
		get { Cache(); return mWidget != null ? mWidget.color : Color.white; }
		set { Cache(); if (mWidget != null) mWidget.color = value; }
	}

	/// <summary>
	/// Only widgets are tinted here; NGUI's TweenColor also tints a SpriteRenderer, a renderer's
	/// material or a light on the object before looking to children.
	/// </summary>
	void Cache() { if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>(); }

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace;

	public Vector3 value {
		get { return worldSpace ? transform.position : transform.localPosition; }
		set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) { return Begin(go, duration, pos, false); }
	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.worldSpace = worldSpace;
		comp.from = comp.value;
		comp.to = pos;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}
