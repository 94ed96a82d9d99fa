// Stands in for the maker's own toolkit (Jalriria, JalririaGames, JalririaTools, BasicTools): platform ids, the behaviour base, extension helpers, object pools, resolution-change signals and tab storage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalriria
{
	public enum Platform { iOS, GooglePlay, Amazon, Steam }
}

namespace JalririaGames
{
	/// <summary>The toolkit's base for the maker's behaviours.</summary>
	public class JalririaBehaviour : MonoBehaviour { }
}

// The game imports these toolkit namespaces without calling anything in them.
namespace JalririaTools { static class NamespaceMarker { } }
namespace BasicTools.JalririaDataReader { static class NamespaceMarker { } }
namespace BasicTools.ButtonInspector { static class NamespaceMarker { } }

public static class JalririaExtensions
{
	public static void AddOrIncrement<TKey>(this Dictionary<TKey, int> dict, TKey key, int amount)
	{
		int value;
		dict.TryGetValue(key, out value);
		dict[key] = value + amount;
	}

	static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();
	static readonly Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>();

	/// <summary>Copies the prefab under the parent at the given local position and returns the copy's T.</summary>
	public static T Instantiate<T>(this GameObject prefab, Transform parent, Vector3 localPosition = default(Vector3)) where T : Component
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.name = prefab.name;
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		go.transform.localScale = prefab.transform.localScale;
		return go.GetComponent<T>();
	}

	public static T GetRandomItem<T>(this IList<T> list)
	{
		return list.Count == 0 ? default(T) : list[list.GetRandomIndex()];
	}

	public static int GetRandomIndex<T>(this IList<T> list)
	{
		return UnityEngine.Random.Range(0, list.Count);
	}

	public static void DestroyAllChildren(this Transform transform)
	{
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			GameObject child = transform.GetChild(i).gameObject;
			child.transform.parent = null;
			UnityEngine.Object.Destroy(child);
		}
	}

	public static void SetLocalX(this Transform transform, float x)
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(x, p.y, p.z);
	}

	public static void SetLocalY(this Transform transform, float y)
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(p.x, y, p.z);
	}

	/// <summary>Moves the transform under the parent, keeping its local scale as it was.</summary>
	public static void SetParentKeepingLocalScale(this Transform transform, Transform parent)
	{
		Vector3 scale = transform.localScale;
		transform.parent = parent;
		transform.localScale = scale;
	}

	public static bool IsLandscape(this ScreenOrientation orientation)
	{
		return orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
	}

	/// <summary>The first component on the object that implements T.</summary>
	public static T GetInterface<T>(this GameObject go) where T : class
	{
		foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (b.gameObject == go && b is T) return b as T;
		}
		return null;
	}

	/// <summary>Coroutine: the object rises from start to peak in upTime, then falls to end in downTime (local positions).</summary>
	public static IEnumerator JumpToPosition(this GameObject go, Vector3 start, Vector3 peak, Vector3 end, float upTime, float downTime)
	{
		for (float time = 0; time < upTime; )
		{
			time += Time.deltaTime;
			float t = Mathf.Clamp(time / upTime, 0f, 1f);
			go.transform.localPosition = new Vector3(Mathf.Lerp(start.x, peak.x, t), start.y + (peak.y - start.y) * (1 - (1 - t) * (1 - t)), Mathf.Lerp(start.z, peak.z, t));
			yield return null;
		}
		for (float time = 0; time < downTime; )
		{
			time += Time.deltaTime;
			float t = Mathf.Clamp(time / downTime, 0f, 1f);
			go.transform.localPosition = new Vector3(Mathf.Lerp(peak.x, end.x, t), peak.y + (end.y - peak.y) * t * t, Mathf.Lerp(peak.z, end.z, t));
			yield return null;
		}
		go.transform.localPosition = end;
	}

	/// <summary>Runs the action on the behaviour after the delay in seconds (or on the next frame).</summary>
	public static Coroutine DelayedAction(this MonoBehaviour behaviour, Action action, float delay = 0)
	{
		return behaviour.StartCoroutine(Delayed(action, delay));
	}

	static IEnumerator Delayed(Action action, float delay)
	{
		if (delay > 0) yield return new WaitForSeconds(delay);
		else yield return null;
		action();
	}

	/// <summary>Coroutine waiting the given seconds of real time, whatever the time scale.</summary>
	public static IEnumerator WaitForRealSeconds(float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end) yield return null;
	}

	public static string NumberToHuman(this int number)
	{
		return number > 999 ? number.ToString("0,000") : number.ToString();
	}

	public static void SetInputEnabled(this UICamera camera, bool enabled)
	{
		camera.enabled = enabled;
	}

	public static string GetHowLongAgo(DateTime time)
	{
		TimeSpan ago = DateTime.Now - time;
		if (ago.TotalMinutes < 1) return "now";
		if (ago.TotalHours < 1) return (int)ago.TotalMinutes + "m";
		if (ago.TotalDays < 1) return (int)ago.TotalHours + "h";
		return (int)ago.TotalDays + "d";
	}

	/// <summary>Fills the prefab's pool with inactive copies.</summary>
	public static void CreatePool(this GameObject prefab, int initialSize)
	{
		List<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new List<GameObject>();
		while (pool.Count < initialSize)
		{
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
			go.name = prefab.name;
			go.SetActive(false);
			pool.Add(go);
		}
	}

	/// <summary>An active copy of the prefab, taken from its pool when one is there.</summary>
	public static GameObject Spawn(this GameObject prefab)
	{
		List<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new List<GameObject>();
		pool.RemoveAll(g => g == null);
		GameObject go;
		if (pool.Count > 0)
		{
			go = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
		}
		else
		{
			go = (GameObject)UnityEngine.Object.Instantiate(prefab);
			go.name = prefab.name;
		}
		spawned[go] = prefab;
		go.SetActive(true);
		return go;
	}

	/// <summary>Puts a spawned object back in its pool, inactive and detached; other objects are destroyed.</summary>
	public static void Recycle(this GameObject go)
	{
		GameObject prefab;
		if (!spawned.TryGetValue(go, out prefab))
		{
			UnityEngine.Object.Destroy(go);
			return;
		}
		spawned.Remove(go);
		go.SetActive(false);
		go.transform.parent = null;
		pools[prefab].Add(go);
	}
}

/// <summary>Tells listeners when the screen's resolution or orientation changes; it watches the screen from a scene object made on first use.</summary>
public class JalririaResolutionChange : MonoBehaviour
{
	public class Signal
	{
		readonly List<Action> listeners = new List<Action>();
		public void Listen(Action a) { Watch(); listeners.Add(a); }
		public void Unlisten(Action a) { listeners.Remove(a); }
		internal void Fire() { foreach (Action a in listeners.ToArray()) a(); }
	}

	public class Signal<T>
	{
		readonly List<Action<T>> listeners = new List<Action<T>>();
		public void Listen(Action<T> a) { Watch(); listeners.Add(a); }
		public void Unlisten(Action<T> a) { listeners.Remove(a); }
		internal void Fire(T value) { foreach (Action<T> a in listeners.ToArray()) a(value); }
	}

	public static readonly Signal ResolutionChanged = new Signal();
	public static readonly Signal<ScreenOrientation> ScreenOrientationChanged = new Signal<ScreenOrientation>();

	int width, height;

	public static bool IsLandscape() { return Screen.width >= Screen.height; }

	static void Watch()
	{
		if (FindObjectOfType<JalririaResolutionChange>() != null) return;
		JalririaResolutionChange instance = new GameObject("JalririaResolutionChange").AddComponent<JalririaResolutionChange>();
		instance.width = Screen.width;
		instance.height = Screen.height;
	}

	void Update()
	{
		if (Screen.width == width && Screen.height == height) return;
		bool wasLandscape = width >= height;
		width = Screen.width;
		height = Screen.height;
		ResolutionChanged.Fire();
		if (IsLandscape() != wasLandscape) ScreenOrientationChanged.Fire(IsLandscape() ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait);
	}
}

/// <summary>Holds the data of the click delegate set on a button of the same object: the call and its parameters.</summary>
public class JalririaDelegateDataholder : MonoBehaviour
{
	public string methodName;
	public MonoBehaviour target;
	public object[] parameters = new object[0];
	public int intParamValue;
}

/// <summary>Remembers a tab's scroll position and selection, and keeps its list items aside while another tab shows.</summary>
public class JalririaTabHelper
{
	public float ScrollPos;
	public int SelectedIndex;
	readonly string name;
	GameObject storage;

	public JalririaTabHelper(string name) { this.name = name; }

	public void StoreItem(Transform item)
	{
		if (storage == null)
		{
			storage = new GameObject(name);
			storage.SetActive(false);
		}
		item.parent = storage.transform;
	}

	public void ReturnItems(Transform parent)
	{
		if (storage == null) return;
		while (storage.transform.childCount > 0) storage.transform.GetChild(0).parent = parent;
	}
}
