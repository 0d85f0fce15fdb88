// Stand-in for Unity's application services (no device): settings from env variables, PlayerPrefs in a JSON file, console log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
		Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
		ChineseSimplified, ChineseTraditional, Unknown
	}
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }
	public enum TouchPhase { Began, Ended, Canceled }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

	public static class Application
	{
		/// <summary>
		/// Fixed here; Unity reports the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string absoluteURL => "";
		public static string dataPath => AppContext.BaseDirectory;
		public static bool runInBackground;
		/// <summary>
		/// Fixed to English; Unity reads the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		/// <summary>Stand-in only: the last URL given to OpenURL.</summary>
		public static string LastOpenedURL;

		/// <summary>UNITY_PERSISTENT_DATA_PATH, else "persistent" under the current directory (made when missing).</summary>
		public static string persistentDataPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				p = Path.GetFullPath(string.IsNullOrEmpty(p) ? "persistent" : p);
				Directory.CreateDirectory(p);
				return p;
			}
		}
		/// <summary>UNITY_INTERNET "off", "0" or "false" means not reachable.</summary>
		public static NetworkReachability internetReachability =>
			(Environment.GetEnvironmentVariable("UNITY_INTERNET") ?? "").Trim().ToLowerInvariant() is "off" or "0" or "false"
				? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void OpenURL(string url) { LastOpenedURL = url; Debug.Log("OpenURL: " + url); }
		public static void ExternalEval(string script) => Debug.Log("ExternalEval: " + script);
		public static void ExternalCall(string function, params object[] args) => Debug.Log("ExternalCall: " + function + "(" + string.Join(", ", args) + ")");
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		/// <summary>
		/// Unity logs errors at error level; here the message only gets an "Error: " prefix on the
		/// console.
		/// </summary>
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	// Kept in memory, loaded lazily from persistentDataPath/PlayerPrefs.json and written back on each change.
	public static class PlayerPrefs
	{
		class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, float> floats { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
		static Store store;
		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Store S
		{
			get
			{
				if (store != null) return store;
				try { store = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Store>(System.IO.File.ReadAllText(File)) : null; }
				catch (Exception e) { Debug.LogError("PlayerPrefs: " + e.Message); }
				return store ??= new Store();
			}
		}
		internal static void Unload() => store = null;
		public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(S));
		public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key);
		public static int GetInt(string key, int d = 0) => S.ints.TryGetValue(key, out var v) ? v : d;
		public static string GetString(string key, string d = "") => S.strings.TryGetValue(key, out var v) ? v : d;
		public static void SetInt(string key, int v) { DeleteQuiet(key); S.ints[key] = v; Save(); }
		public static void SetString(string key, string v) { DeleteQuiet(key); S.strings[key] = v ?? ""; Save(); }
		static void DeleteQuiet(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
	}

	public sealed class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
	public static class Screen
	{
		/// <summary>
		/// Fixed portrait size; Unity gives the current screen or window size in pixels.
		/// </summary>
		public static int width => 1080;
		public static int height => 1920;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}
	// No touches and the mouse is up: tests drive the game through its handlers.
	public static class Input
	{
		public static Touch[] touches => Array.Empty<Touch>();
		public static Vector3 mousePosition => Vector3.zero;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
	}

	public sealed class SystemInfo
	{
		public static string deviceName => Environment.MachineName;
		/// <summary>Stable per machine: a hash of the machine name.</summary>
		public static string deviceUniqueIdentifier => Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
	}

	public static class Physics
	{
		/// <summary>
		/// Never hits anything and leaves hit default; Unity's raycast tests the scene's colliders.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { hit = default; return false; }
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// Offsets the local rect by the world position only, ignoring rotation, scale and parent
		/// scaling; Unity uses the transformed corners.
		/// </summary>
		static Rect WorldRect(RectTransform t) { var r = t.rect; var p = t.position; return new Rect(p.x + r.x, p.y + r.y, r.width, r.height); }
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point) => WorldRect(rect).Contains(point);
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 point, Camera cam, out Vector2 local)
		{
			// Only the rect's position is subtracted, so a point (300, 400) on a rect at (100,
			// 100) gives (200, 300); cam, rotation and scale are ignored and it always returns
			// true, while Unity projects the point through the camera onto the rect's plane and
			// can return false.
			local = point - (Vector2)rect.position;
			return true;
		}
		public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
		// The bounds of every RectTransform under child, relative to root's position.
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			var rects = child.GetComponentsInChildren<RectTransform>();
			if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
			float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
			foreach (var r in rects)
			{
				var w = WorldRect(r);
				x0 = Math.Min(x0, w.x); y0 = Math.Min(y0, w.y); x1 = Math.Max(x1, w.x + w.width); y1 = Math.Max(y1, w.y + w.height);
			}
			var p = root.position;
			return new Bounds(new Vector3((x0 + x1) / 2 - p.x, (y0 + y1) / 2 - p.y), new Vector3(x1 - x0, y1 - y0));
		}
	}

	// Android-only code paths: the desktop stand-in has no Java.
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) => throw new NotSupportedException("no Android here");
		protected AndroidJavaObject() { }
		public T Call<T>(string method, params object[] args) => default;
		public void Call(string method, params object[] args) { }
		public T CallStatic<T>(string method, params object[] args) => default;
		public T GetStatic<T>(string field) => default;
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) => throw new NotSupportedException("no Android here");
	}
}
