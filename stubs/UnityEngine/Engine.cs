// Stand-in for the Unity engine's player loop: scene registry, message calls, lifecycle, coroutines, Invoke, Destroy and frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for Unity's player loop. Static lists hold the scene, the live behaviours, the
	/// coroutines, the pending Invoke calls and the delayed destroys. Frame advances a fixed clock
	/// and walks these lists in a set order, and Reset empties them all for a fresh start in the
	/// same process.
	/// </summary>
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal IEnumerator Routine;
		internal string MethodName;
		internal object waitingOn;
		internal float resumeTime;
		internal bool done;
	}

	/// <summary>The host's side of the engine: it runs frames; the start calls <see cref="Frame"/>.</summary>
	public static class Engine
	{
		/// <summary>
		/// Every frame moves the clock by exactly this amount, whereas Unity's frame time varies
		/// from frame to frame.
		/// </summary>
		public const float FrameTime = 0.05f;
		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		class Invocation { public MonoBehaviour target; public string method; public float time; }

		/// <summary>Forgets the whole scene (a new start in the same process).</summary>
		public static void Reset()
		{
			scene.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear();
			Time.Reset();
		}

		internal static void Register(GameObject go) { scene.Add(go); }
		internal static IEnumerable<GameObject> SceneObjects() { return scene.Where(g => !g.destroyed).ToList(); }

		internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.isAsset) yield break;
			foreach (Component c in go.components.ToArray())
				if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (!includeInactive && !child.gameObject.activeSelf) continue;
				foreach (Component c in InChildren(child.gameObject, type, includeInactive)) yield return c;
			}
		}

		static MethodInfo Find(Type type, string name, object arg, bool withArg)
		{
			string key = type.FullName + "." + name + (withArg ? "/" + (arg == null ? "null" : arg.GetType().FullName) : "");
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
					var ps = mi.GetParameters();
					if (ps.Length == 0 || (withArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))))
					{
						if (m == null || ps.Length > m.GetParameters().Length) m = mi;
					}
				}
			methods[key] = m;
			return m;
		}

		/// <summary>Calls a method by name, as SendMessage and the lifecycle do; returns what it returned.</summary>
		internal static object Call(Component target, string name, object arg, bool withArg)
		{
			MethodInfo m = Find(target.GetType(), name, arg, withArg);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void EnsureAwake(MonoBehaviour mb)
		{
			if (mb.awoken) return;
			mb.awoken = true;
			Call(mb, "Awake", null, false);
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
			behaviours.Add(mb);
			if (c.gameObject.activeInHierarchy)
			{
				EnsureAwake(mb);
				if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable", null, false);
			}
		}

		internal static List<KeyValuePair<GameObject, bool>> Snapshot(Transform root)
		{
			var r = new List<KeyValuePair<GameObject, bool>>();
			Walk(root, t => r.Add(new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy)));
			return r;
		}

		static void Walk(Transform t, Action<Transform> a)
		{
			a(t);
			foreach (Transform c in t.children.ToArray()) Walk(c, a);
		}

		/// <summary>Calls Awake/OnEnable or OnDisable on what a change turned on or off.</summary>
		internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
		{
			foreach (var pair in before)
			{
				GameObject go = pair.Key;
				bool now = go.activeInHierarchy;
				if (now == pair.Value) continue;
				foreach (Component c in go.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || c.destroyed) continue;
					if (now)
					{
						if (!behaviours.Contains(mb)) behaviours.Add(mb);
						EnsureAwake(mb);
						if (mb.enabled && go.activeInHierarchy) Call(mb, "OnEnable", null, false);
					}
					else
					{
						if (mb.enabled) Call(mb, "OnDisable", null, false);
						StopCoroutines(mb, co => true);
					}
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			var co = new Coroutine { owner = owner, Routine = routine, MethodName = MethodNameOf(routine) };
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				// Unity reports this case as an error, but this stub only logs a warning.
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static string MethodNameOf(IEnumerator e)
		{
			string n = e.GetType().Name;
			int a = n.IndexOf('<'), b = n.IndexOf('>');
			return a >= 0 && b > a ? n.Substring(a + 1, b - a - 1) : n;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == owner && which(c)).ToList())
			{
				co.done = true;
				coroutines.Remove(co);
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.waitingOn;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.resumeTime;
			if (w is Coroutine c) return c.done;
			if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { Finish(co); return; }
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
				if (y is Coroutine c && c.done) continue;
				co.waitingOn = y;
				if (y is WaitForSeconds ws) co.resumeTime = Time.time + ws.seconds;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || !Ready(co, endOfFrame)) continue;
				if (co.owner.destroyed || co.owner.gameObject == null || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
				co.waitingOn = null;
				Step(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time)
		{
			invokes.Add(new Invocation { target = mb, method = method, time = Time.time + time });
		}
		internal static void CancelInvoke(MonoBehaviour mb) { invokes.RemoveAll(i => i.target == mb); }

		internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				bool wasActive = go.activeInHierarchy;
				foreach (Component c in go.components.ToArray().Reverse()) DestroyComponent(c, wasActive);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				scene.Remove(go);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform does nothing here, while Unity refuses the request and
				// logs an error.
				if (c is Transform) return;
				DestroyComponent(c, c.gameObject != null && c.gameObject.activeInHierarchy);
				c.gameObject?.components.Remove(c);
			}
			else obj.OnDestroyInternal();
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour mb)
			{
				if (active && mb.enabled) Call(mb, "OnDisable", null, false);
				StopCoroutines(mb, co => true);
				CancelInvoke(mb);
				if (mb.awoken) Call(mb, "OnDestroy", null, false);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		/// <summary>Runs one frame: Start, Update, Invoke, coroutines, LateUpdate, end of frame, destroys.</summary>
		public static void Frame()
		{
			// Only Start, Update, Invoke targets, coroutines and LateUpdate are driven. Unity also
			// calls FixedUpdate, OnGUI and other messages during each frame.
			Time.Advance(FrameTime);
			var list = behaviours.ToList();
			foreach (MonoBehaviour mb in list)
				if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
				{
					mb.started = true;
					Call(mb, "Start", null, false);
				}
			foreach (MonoBehaviour mb in list)
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, "Update", null, false);
			foreach (Invocation inv in invokes.Where(i => i.time <= Time.time).ToList())
			{
				invokes.Remove(inv);
				if (!inv.target.destroyed && inv.target.gameObject.activeInHierarchy) Call(inv.target, inv.method, null, false);
			}
			RunCoroutines(false);
			foreach (MonoBehaviour mb in list)
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, "LateUpdate", null, false);
			RunCoroutines(true);
			foreach (var d in pendingDestroys.Where(p => p.Value <= Time.time).ToList())
			{
				pendingDestroys.Remove(d);
				DestroyNow(d.Key);
			}
			Input.NextFrame();
		}

		/// <summary>Runs frames for the given simulated seconds.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime));
			for (int i = 0; i < frames; i++) Frame();
		}
	}
}
