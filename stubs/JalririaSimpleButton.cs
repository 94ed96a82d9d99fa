// Stands in for the maker's button toolkit (JalririaSimpleButton, JalririaSimpleTab): an NGUI button that calls the method set as its click delegate on OnClick, and its double-click delegate on a quick second click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class JalririaSimpleButton : MonoBehaviour
{
	/// <summary>Longest time, in seconds, between two clicks that make a double click.</summary>
	public const float DoubleClickTime = 0.5f;

	public UISprite buttonSprite;
	public UILabel label;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	bool isEnabled = true;
	string text;
	string clickMethod, doubleClickMethod;
	MonoBehaviour clickTarget, doubleClickTarget;
	object[] clickArgs, doubleClickArgs;
	float lastClickTime = float.MinValue;

	public UISprite ButtonSprite
	{
		get
		{
			if (buttonSprite == null) buttonSprite = GetComponent<UISprite>();
			if (buttonSprite == null) buttonSprite = GetComponentInChildren<UISprite>();
			return buttonSprite;
		}
	}

	/// <summary>The button's caption, shown on its label.</summary>
	public string Text
	{
		get { UILabel l = Label; return l != null ? l.text : text; }
		set { text = value; UILabel l = Label; if (l != null) l.text = value; }
	}

	UILabel Label
	{
		get
		{
			if (label == null) label = GetComponentInChildren<UILabel>();
			return label;
		}
	}

	/// <summary>A disabled button ignores clicks and, like an NGUI button, turns its collider off.</summary>
	public bool IsEnabled
	{
		get { return isEnabled; }
		set
		{
			isEnabled = value;
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
		}
	}

	/// <summary>On click, calls the named method of the target with the arguments; they are also kept in the object's JalririaDelegateDataholder,
	/// which a prefab sets for a delegate chosen in the editor.</summary>
	public void SetClickDelegate(string method, MonoBehaviour target, params object[] args)
	{
		clickMethod = method;
		clickTarget = target;
		clickArgs = args ?? new object[0];
		JalririaDelegateDataholder data = GetComponent<JalririaDelegateDataholder>();
		if (data == null) data = gameObject.AddComponent<JalririaDelegateDataholder>();
		data.methodName = method;
		data.target = target;
		data.parameters = clickArgs;
		data.intParamValue = clickArgs.Length > 0 && clickArgs[0] is int ? (int)clickArgs[0] : 0;
	}

	public void SetDoubleClickDelegate(string method, MonoBehaviour target, params object[] args)
	{
		doubleClickMethod = method;
		doubleClickTarget = target;
		doubleClickArgs = args ?? new object[0];
	}

	public void ClearClickDelegates()
	{
		clickMethod = doubleClickMethod = null;
		clickTarget = doubleClickTarget = null;
	}

	protected virtual void OnClick()
	{
		if (!isEnabled) return;
		float now = Time.realtimeSinceStartup;
		bool isDouble = now - lastClickTime <= DoubleClickTime;
		lastClickTime = isDouble ? float.MinValue : now;
		EventDelegate.Execute(onClick);
		JalririaDelegateDataholder data = GetComponent<JalririaDelegateDataholder>();
		if (string.IsNullOrEmpty(clickMethod) && data != null) Call(data.methodName, data.target, new object[] { data.intParamValue });
		else Call(clickMethod, clickTarget, clickArgs);
		if (isDouble) Call(doubleClickMethod, doubleClickTarget, doubleClickArgs);
	}

	/// <summary>Calls the target's method of that name (public or not) with the arguments; a coroutine is started on the target.</summary>
	static void Call(string method, MonoBehaviour target, object[] args)
	{
		if (string.IsNullOrEmpty(method) || target == null) return;
		MethodInfo best = null;
		for (Type t = target.GetType(); t != null && best == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == method && (best == null || m.GetParameters().Length == args.Length)) best = m;
			}
		}
		if (best == null)
		{
			Debug.LogWarning("JalririaSimpleButton: " + target.GetType().Name + " has no method " + method);
			return;
		}
		ParameterInfo[] ps = best.GetParameters();
		object[] values = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++) values[i] = i < args.Length ? args[i] : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
		IEnumerator routine = best.Invoke(target, values) as IEnumerator;
		if (routine != null) target.StartCoroutine(routine);
	}
}

/// <summary>A button that shows whether its tab is the selected one, by its sprite when selected/unselected sprite names are given.</summary>
public class JalririaSimpleTab : JalririaSimpleButton
{
	public string selectedSpriteName, unselectedSpriteName;
	bool isSelected;

	public bool IsSelected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			string sprite = value ? selectedSpriteName : unselectedSpriteName;
			if (!string.IsNullOrEmpty(sprite) && ButtonSprite != null) ButtonSprite.spriteName = sprite;
		}
	}
}
