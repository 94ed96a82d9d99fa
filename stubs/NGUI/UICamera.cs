// Stand-in for NGUI's UICamera: delivers the player's input (one text command a line) as NGUI's messages, and the renderer's stand-in: a text screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme { Mouse, Touch, Controller }

	public static BetterList<UICamera> list = new BetterList<UICamera>();
	public static GameObject selectedObject;
	public static GameObject hoveredObject;
	public static Camera currentCamera;
	public static ControlScheme currentScheme = ControlScheme.Mouse;
	public static KeyCode currentKey = KeyCode.None;
	public static Vector3 lastWorldPosition;
	public static bool inputHasFocus;
	static readonly Stack<GameObject> selectedStack = new Stack<GameObject>();
	static GameObject lastClicked;
	static float lastClickTime;

	public bool useKeyboard = true;
	public bool allowMultiTouch = true;

	void Awake()
	{
		// Cameras are appended in the order they wake here, while NGUI keeps this list sorted by
		// camera depth.
		list.Add(this);
		currentCamera = GetComponent<Camera>();
	}

	void OnDestroy() { list.Remove(this); }

	public static void PushSelectedObject() { selectedStack.Push(selectedObject); }
	public static void PopSelectedObject() { if (selectedStack.Count > 0) selectedObject = selectedStack.Pop(); }

	static void Notify(GameObject go, string message, object arg)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// NGUI sends clicks only to objects its raycast hits, which means objects with an enabled
	/// collider. Here an object without a collider also counts if it has one of two things: an
	/// enabled script with a click, press, drop or drag-start handler (sound players and
	/// drag-scroll views aside), or a UIEventListener or UIButton.
	/// </summary>
	static bool IsClickable(GameObject go)
	{
		Collider collider = go.GetComponent<Collider>();
		if (collider != null) return collider.enabled;
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is MonoBehaviour mb && mb.enabled)
				foreach (string m in new[] { "OnClick", "OnPress", "OnDrop", "OnDragStart" })
				{
					MethodInfo mi = c.GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (mi != null && !(c is UIPlaySound) && !(c is UIDragScrollView)) return true;
				}
			if (c is UIEventListener || c is UIButton) return true;
		}
		return false;
	}

	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

	static IEnumerable<GameObject> Active(Transform t)
	{
		if (!t.gameObject.activeInHierarchy) yield break;
		yield return t.gameObject;
		foreach (Transform c in t) foreach (GameObject g in Active(c)) yield return g;
	}

	/// <summary>Finds an active object by its name or (the end of) its path; clickable ones first, the last drawn first.
	/// NAME#N picks the N-th of the objects so named, in screen order (as list entries made from one prefab).</summary>
	public static GameObject FindTarget(string name)
	{
		int hash = name.LastIndexOf('#'), nth = 0;
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
		var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
		var found = roots.SelectMany(r => Active(r)).Where(g => g.name == name || PathOf(g.transform) == name || PathOf(g.transform).EndsWith("/" + name)).ToList();
		if (nth > 0) return (found.Any(IsClickable) ? found.Where(IsClickable) : found).ElementAtOrDefault(nth - 1);
		return found.Where(IsClickable).LastOrDefault() ?? found.LastOrDefault();
	}

	/// <summary>Runs one command of the player's; false on quit. What it shows goes to output.</summary>
	public static bool Execute(string line, Transform screenRoot, TextWriter output)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return true;
		string command = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
		switch (command)
		{
			case "quit":
				return false;
			case "show":
				PrintScreen(screenRoot, output);
				return true;
			case "wait":
				Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
				return true;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
				Engine.Frame();
				Engine.Frame();
				return true;
			case "click":
			{
				GameObject go = Target(rest, output);
				if (go == null) return true;
				if (!IsClickable(go)) { output.WriteLine(rest + " can't be clicked"); return true; }
				hoveredObject = go;
				Notify(go, "OnPress", true);
				Notify(go, "OnPress", false);
				Notify(go, "OnClick", null);
				// a second click on the same object soon after is a double click, as NGUI tells it
				if (go == lastClicked && Time.realtimeSinceStartup - lastClickTime < 0.35f) { Notify(go, "OnDoubleClick", null); lastClicked = null; }
				else { lastClicked = go; lastClickTime = Time.realtimeSinceStartup; }
				selectedObject = go;
				Engine.Frame();
				return true;
			}
			case "drag":
			{
				string[] names = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (names.Length != 2) { output.WriteLine("usage: drag FROM TO"); return true; }
				GameObject from = Target(names[0], output), to = Target(names[1], output);
				if (from == null || to == null) return true;
				hoveredObject = from;
				Notify(from, "OnPress", true);
				Notify(from, "OnDragStart", null);
				// The real pointer movement that NGUI passes to OnDrag is replaced by a fixed
				// delta of one unit on each axis, sent once.
				Notify(from, "OnDrag", new Vector2(1, 1));
				Engine.Frame();
				hoveredObject = to;
				Notify(from, "OnPress", false);
				Notify(to, "OnDrop", from);
				Notify(from, "OnDragEnd", null);
				Engine.Frame();
				return true;
			}
			case "type":
			{
				string[] nt = rest.Split(new[] { ' ' }, 2);
				GameObject go = Target(nt[0], output);
				UIInput input = go == null ? null : go.GetComponentInChildren<UIInput>();
				UISlider slider = go == null || input != null ? null : go.GetComponentInChildren<UISlider>();
				if (slider != null && nt.Length > 1 && float.TryParse(nt[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) { slider.value = v; Engine.Frame(); return true; }
				if (input == null) { if (go != null) output.WriteLine("not a text field: " + nt[0]); return true; }
				selectedObject = go;
				// The whole text is set at once, while NGUI's UIInput builds it from keystrokes as
				// they arrive while the field is selected.
				input.value = nt.Length > 1 ? nt[1] : "";
				Engine.Frame();
				return true;
			}
			default:
				output.WriteLine("commands: show, click NAME, drag FROM TO, type NAME TEXT, key KEYCODE, wait SECONDS, quit");
				return true;
		}
	}

	static GameObject Target(string name, TextWriter output)
	{
		GameObject go = FindTarget(name);
		if (go == null) output.WriteLine("nothing called " + name + " on the screen");
		return go;
	}

	/// <summary>Prints each active panel under the root (and each panel at the top of the scene): its labels' text and, in brackets, what can be clicked.</summary>
	public static void PrintScreen(Transform root, TextWriter output)
	{
		if (root == null) return;
		var panels = root.Cast<Transform>().ToList();
		panels.AddRange(UnityEngine.Object.FindObjectsOfType<UIPanel>().Select(p => p.transform).Where(t => t.parent == null));
		foreach (Transform panel in panels)
		{
			if (!panel.gameObject.activeInHierarchy) continue;
			var lines = new List<string>();
			Describe(panel, lines, "  ", false);
			if (lines.Count == 0) continue;
			output.WriteLine("[" + panel.name + "]");
			foreach (string l in lines) output.WriteLine(l);
		}
		output.Flush();
	}

	static string Text(GameObject go)
	{
		UILabel label = go.GetComponent<UILabel>();
		return label != null && label.enabled && label.alpha > 0f && !string.IsNullOrEmpty(label.text) ? label.text.Replace("\n", " ") : null;
	}

	static void Describe(Transform t, List<string> lines, string indent, bool inButton)
	{
		foreach (Transform c in t)
		{
			if (!c.gameObject.activeInHierarchy) continue;
			if (IsClickable(c.gameObject))
			{
				var texts = new List<string>();
				Collect(c, texts);
				lines.Add(indent + "[" + c.name + "]" + (texts.Count > 0 ? " " + string.Join(" | ", texts) : ""));
				Describe(c, lines, indent + "  ", true);
				continue;
			}
			string text = Text(c.gameObject);
			if (text != null && !inButton) lines.Add(indent + text);
			Describe(c, lines, indent, inButton);
		}
	}

	static void Collect(Transform t, List<string> texts)
	{
		string own = Text(t.gameObject);
		if (own != null) texts.Add(own);
		foreach (Transform c in t)
			if (c.gameObject.activeInHierarchy && !IsClickable(c.gameObject)) Collect(c, texts);
	}

}
