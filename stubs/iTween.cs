// Stands in for iTween (the tweening library): each tween is an iTween component on its GameObject that runs for its time in Update and then sends its callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInQuart, easeInExpo, easeOutExpo, easeInOutSine, easeInCirc, easeOutCirc, linear, spring, easeInBounce, easeInOutBounce }
	public enum LoopType { none, loop, pingPong }

	public class CameraFade : MonoBehaviour { public Texture2D texture; public int depth; public float alpha; }
	static CameraFade cameraFade;
	static readonly List<iTween> tweens = new List<iTween>();

	string type, method;
	Hashtable args;
	float time = 1, delay, elapsed, lastRealTime = -1;
	bool running, disposed, realTime, isLocal, reverse;
	EaseType ease = EaseType.easeOutExpo;
	LoopType loop = LoopType.none;
	Vector3 from, to;
	float fromValue, toValue;
	Vector3 lastOffset;
	AudioSource audioSource;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
	public static void MoveAdd(GameObject target, Hashtable args) { Launch(target, args, "move", "add"); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, "move", "from"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, args, "rotate", "add"); }
	public static void RotateAdd(GameObject target, Vector3 amount, float time) { RotateAdd(target, Hash("amount", amount, "time", time)); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale"); }
	public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, args, "punch", "position"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }
	public static void ShakePosition(GameObject target, Vector3 amount, float time) { ShakePosition(target, Hash("amount", amount, "time", time)); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "float"); }
	public static void AudioTo(GameObject target, Hashtable args) { Launch(target, args, "audio", "to"); }

	/// <summary>Puts a full-screen fade with the given texture in front of the cameras, fully clear.</summary>
	public static GameObject CameraFadeAdd(Texture2D texture, int depth)
	{
		cameraFade = FindObjectOfType<CameraFade>();
		if (cameraFade == null) cameraFade = new GameObject("iTween Camera Fade").AddComponent<CameraFade>();
		cameraFade.texture = texture;
		cameraFade.depth = depth;
		cameraFade.alpha = 0;
		return cameraFade.gameObject;
	}

	public static void CameraFadeTo(float amount, float time) { CameraFadeTween(null, amount, time); }
	public static void CameraFadeFrom(float amount, float time) { CameraFadeTween(amount, 0, time); }

	static void CameraFadeTween(float? start, float end, float time)
	{
		cameraFade = FindObjectOfType<CameraFade>();
		if (cameraFade == null) return;
		Stop(cameraFade.gameObject);
		if (start.HasValue) cameraFade.alpha = start.Value;
		Launch(cameraFade.gameObject, Hash("from", cameraFade.alpha, "to", end, "time", time, "easetype", EaseType.linear), "camerafade", "to");
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween t in tweens.ToArray()) if (t != null && t.gameObject == target) t.Dispose();
	}

	static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		iTween t = target.AddComponent<iTween>();
		tweens.Add(t);
		t.type = type;
		t.method = method;
		t.args = args;
		if (args.Contains("time")) t.time = Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) t.delay = Convert.ToSingle(args["delay"]);
		if (args.Contains("easetype")) t.ease = (EaseType)args["easetype"];
		if (args.Contains("looptype")) t.loop = (LoopType)args["looptype"];
		t.realTime = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
		t.isLocal = args.Contains("islocal") && (bool)args["islocal"];
		if (type == "punch" || type == "shake") t.ease = EaseType.linear;
	}

	void Update()
	{
		if (disposed) return;
		float dt = Time.deltaTime;
		if (realTime)
		{
			float now = Time.realtimeSinceStartup;
			dt = lastRealTime < 0 ? 0 : now - lastRealTime;
			lastRealTime = now;
		}
		if (!running)
		{
			delay -= dt;
			if (delay > 0) return;
			dt = -delay;
			TweenStart();
		}
		elapsed += dt;
		float percent = Percent;
		Apply(reverse ? 1 - percent : percent);
		SendCallback("onupdate");
		if (percent < 1) return;
		if (loop == LoopType.none)
		{
			SendCallback("oncomplete");
			Dispose();
			return;
		}
		elapsed = 0;
		if (loop == LoopType.pingPong) reverse = !reverse;
	}

	void TweenStart()
	{
		running = true;
		foreach (iTween other in tweens.ToArray())
		{
			if (other != this && other != null && other.gameObject == gameObject && other.running && other.type == type && other.method == method && type != "value") other.Dispose();
		}
		Transform tr = transform;
		switch (type)
		{
			case "move":
				from = isLocal ? tr.localPosition : tr.position;
				if (method == "to") to = VectorArg("position", from);
				else if (method == "from") { to = from; from = VectorArg("position", from); }
				else to = from + VectorArg("amount", Vector3.zero);
				break;
			case "scale": from = tr.localScale; to = VectorArg("scale", from); break;
			case "rotate":
				from = tr.eulerAngles;
				to = method == "to" ? VectorArg("rotation", from) : from + VectorArg("amount", Vector3.zero);
				if (method == "to") to = new Vector3(from.x + DeltaAngle(from.x, to.x), from.y + DeltaAngle(from.y, to.y), from.z + DeltaAngle(from.z, to.z));
				break;
			case "punch": from = method == "scale" ? tr.localScale : tr.position; to = VectorArg("amount", Vector3.zero); lastOffset = Vector3.zero; break;
			case "shake": from = isLocal ? tr.localPosition : tr.position; to = VectorArg("amount", Vector3.zero); break;
			case "audio":
				audioSource = GetComponent<AudioSource>();
				fromValue = audioSource != null ? audioSource.volume : 0;
				toValue = args.Contains("volume") ? Convert.ToSingle(args["volume"]) : fromValue;
				break;
			default: fromValue = Convert.ToSingle(args["from"]); toValue = Convert.ToSingle(args["to"]); break;
		}
	}

	/// <summary>A Vector3 argument, or the start value with the named "x"/"y"/"z" arguments put in.</summary>
	Vector3 VectorArg(string name, Vector3 start)
	{
		if (args.Contains(name)) return args[name] is Transform ? ((Transform)args[name]).position : (Vector3)args[name];
		Vector3 v = start;
		if (args.Contains("x")) v.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y")) v.y = Convert.ToSingle(args["y"]);
		if (args.Contains("z")) v.z = Convert.ToSingle(args["z"]);
		return v;
	}

	void Apply(float percent)
	{
		Transform tr = transform;
		float e = Ease(ease, percent);
		switch (type)
		{
			case "move":
				if (isLocal) tr.localPosition = Lerp(from, to, e); else tr.position = Lerp(from, to, e);
				break;
			case "scale": tr.localScale = Lerp(from, to, e); break;
			case "rotate": tr.eulerAngles = Lerp(from, to, e); break;
			case "punch":
				Vector3 offset = new Vector3(Punch(to.x, percent), Punch(to.y, percent), Punch(to.z, percent));
				if (method == "scale") tr.localScale = from + offset;
				else tr.position = tr.position - lastOffset + offset;
				lastOffset = offset;
				break;
			case "shake":
				float left = 1 - percent;
				Vector3 s = percent >= 1 ? Vector3.zero : new Vector3(UnityEngine.Random.Range(-to.x * left, to.x * left), UnityEngine.Random.Range(-to.y * left, to.y * left), UnityEngine.Random.Range(-to.z * left, to.z * left));
				if (isLocal) tr.localPosition = from + s; else tr.position = from + s;
				break;
			case "audio": if (audioSource != null) audioSource.volume = Lerp(fromValue, toValue, e); break;
			case "camerafade": GetComponent<CameraFade>().alpha = Lerp(fromValue, toValue, e); break;
		}
	}

	void SendCallback(string name)
	{
		if (!args.Contains(name)) return;
		object value = args[name + "params"];
		if (type == "value" && name == "onupdate") value = Lerp(fromValue, toValue, Ease(ease, Percent));
		GameObject target = args.Contains(name + "target") ? (GameObject)args[name + "target"] : gameObject;
		if (target != null) target.SendMessage((string)args[name], value, SendMessageOptions.DontRequireReceiver);
	}

	float Percent { get { return time > 0 ? Mathf.Clamp(elapsed / time, 0f, 1f) : 1; } }

	void Dispose()
	{
		disposed = true;
		tweens.Remove(this);
		Destroy(this);
	}

	void OnDestroy() { tweens.Remove(this); }

	static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
	static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
	static float DeltaAngle(float a, float b) { float d = ((b - a) % 360 + 540) % 360 - 180; return d; }

	static float Punch(float amplitude, float value)
	{
		if (value == 0 || value == 1) return 0;
		const float period = 0.3f;
		return amplitude * MathF.Pow(2, -10 * value) * MathF.Sin(value * (2 * MathF.PI) / period);
	}

	static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeInExpo: return t == 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
			case EaseType.easeOutExpo: return t == 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
			case EaseType.easeInOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1);
			case EaseType.easeInCirc: return 1 - MathF.Sqrt(1 - t * t);
			case EaseType.easeOutCirc: return MathF.Sqrt(1 - (t - 1) * (t - 1));
			case EaseType.spring: return (MathF.Sin(t * MathF.PI * (0.2f + 2.5f * t * t * t)) * MathF.Pow(1 - t, 2.2f) + t) * (1 + 1.2f * (1 - t));
			case EaseType.easeInBounce: return 1 - BounceOut(1 - t);
			case EaseType.easeInOutBounce: return t < 0.5f ? (1 - BounceOut(1 - 2 * t)) * 0.5f : BounceOut(2 * t - 1) * 0.5f + 0.5f;
			default: return t;
		}
	}

	static float BounceOut(float t)
	{
		if (t < 1 / 2.75f) return 7.5625f * t * t;
		if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
