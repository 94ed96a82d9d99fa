// Stand-in for the Unity engine's runtime services: Time, Debug, Application, PlayerPrefs, Input, Screen, Camera, Cursor, Social and the art placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeScale = 1f;
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static int frameCount { get; private set; }
		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; }
	}

	public static class Debug
	{
		/// <summary>Where the game's log goes; standard error unless the host says otherwise (null drops it).</summary>
		public static TextWriter Output = Console.Error;
		public static bool isDebugBuild { get { return false; } }
		static void Write(string kind, object message) { Output?.WriteLine(kind + message); }
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("warning: ", message); }
		public static void LogError(object message) { Write("error: ", message); }
		public static void LogError(object message, Object context) { Write("error: ", message); }
		public static void LogException(Exception e) { Write("exception: ", e); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

	public static class Application
	{
		/// <summary>The save folder; the host sets it.</summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "saves");
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isQuitting { get; private set; }
		/// <summary>What the host does when the game asks for a level (scene) to be loaded.</summary>
		public static Action<object> LevelLoader;
		public static readonly List<string> OpenedUrls = new List<string>();
		public static void Quit() { isQuitting = true; }
		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("open url: " + url); }
		public static void LoadLevel(int index) { LevelLoader?.Invoke(index); }
		public static void LoadLevel(string name) { LevelLoader?.Invoke(name); }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static void Save() { }
	}

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, F1 = 282, Mouse0 = 323 }
	public struct Touch { public Vector2 position, deltaPosition; }

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		public static Touch[] touches { get { return new Touch[0]; } }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axis) { return 0f; }
		/// <summary>The host presses a key: down in the next frame, released in the one after.</summary>
		public static void PressKey(KeyCode key) { down.Add(key); }
		/// <summary>The host calls this before each frame to move pressed keys on.</summary>
		public static void NextFrame()
		{
			up.Clear();
			up.UnionWith(down);
			down.Clear();
		}
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

	public static class Screen
	{
		public static int width = 1280, height = 720;
		public static bool fullScreen;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true;
		public static bool showCursor = true;
	}

	public enum CursorMode { Auto, ForceSoftware }
	public static class Cursor
	{
		public static bool visible = true;
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 1f;
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.tag == "MainCamera") return c;
				return null;
			}
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return new Vector3((p.x / Screen.width - 0.5f) * 2f * orthographicSize * Screen.width / Screen.height, (p.y / Screen.height - 0.5f) * 2f * orthographicSize, p.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	public class PropertyAttribute : Attribute { }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

	// art that the renderer and the speakers use: blank placeholders named after their resource path
	public class Texture : Object { public int width = 1, height = 1; }
	public class Texture2D : Texture
	{
		readonly Dictionary<int, Color> pixels = new Dictionary<int, Color>();
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
		public void Apply() { }
	}
	public class Sprite : Object { }
	public class Font : Object { }
	public class Mesh : Object { }
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public int renderQueue;
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string property, float value) { floats[property] = value; }
		public Material() { }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; name = source.name; }
	}
	public class AudioClip : Object
	{
		public float length = 1f;
	}
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time;
		public bool loop, playOnAwake = true;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; time = 0; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; time = 0; }
	}
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}
	public class Collider : Component
	{
		public bool enabled = true;
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size;
		public Bounds bounds { get { return new Bounds(transform.position + center, Vector3.Scale(size, transform.lossyScale)); } }
	}
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	/// <summary>A GET of its URL, really sent (a BestHTTP request): done once the answer or the failure has come.</summary>
	public class WWW : IDisposable
	{
		readonly BestHTTP.HTTPRequest request;

		public WWW(string url) { request = new BestHTTP.HTTPRequest(new Uri(url)).Send(); }

		public bool isDone { get { return request.IsDone; } }
		public string error
		{
			get
			{
				if (!isDone || (request.Response != null && request.Response.IsSuccess)) return null;
				return request.Response != null ? request.Response.StatusCode + " " + request.Response.Message : request.Exception.Message;
			}
		}
		public void Dispose() { }
	}

	public static class Social
	{
		// the one platform here, nobody signed in: Google Play Games', which the game activates
		static ISocialPlatform active = new GooglePlayGames.PlayGamesPlatform();
		public static ISocialPlatform Active { get { return active; } set { active = value; } }
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
		public static void ReportProgress(string id, double progress, Action<bool> callback) { Active.ReportProgress(id, progress, callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}
}
