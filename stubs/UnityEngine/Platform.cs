// Stand-in for the Unity engine (UnityEngine): Time, Screen, Input, Application, SystemInfo, PlayerPrefs, Debug and the enums they use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Chinese = 6, Danish = 8, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15, Italian = 21, Japanese = 22, Norwegian = 27, Polish = 28, Portuguese = 29, Russian = 30, Spanish = 34, Swedish = 35, Unknown = 42 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Menu = 319, Mouse0 = 323
	}

	public static class Time
	{
		internal static float s_Time, s_DeltaTime = 1f / 60f;
		internal static int s_FrameCount;
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return s_DeltaTime * timeScale; } }
		/// <summary>
		/// The setter drops the value, so fixedDeltaTime stays equal to the frame step, unlike
		/// Unity, which keeps what is set (0.02 by default).
		/// </summary>
		public static float fixedDeltaTime { get { return s_DeltaTime; } set { } }
		public static float time { get { return s_Time; } }
		public static int frameCount { get { return s_FrameCount; } }
	}

	public static class Screen
	{
		public static int width { get { return Engine.s_Width; } }
		public static int height { get { return Engine.s_Height; } }
		/// <summary>
		/// A fixed 264 whatever the display, where Unity reports the density of the device's own
		/// screen.
		/// </summary>
		public static float dpi { get { return 264f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Fed by the engine's typed commands: one finger (id 0), mirrored on mouse button 0.
	public static class Input
	{
		internal static List<Touch> s_Touches = new List<Touch>();
		internal static Vector3 s_MousePosition;
		internal static bool s_MouseHeld, s_MouseDown, s_MouseUp;
		internal static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

		public static Touch[] touches { get { return s_Touches.ToArray(); } }
		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static Vector3 mousePosition { get { return s_MousePosition; } }
		/// <summary>
		/// Only button 0 ever reads as pressed in this stub; Unity also reports the right (1) and
		/// middle (2) buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_MouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_MouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_MouseUp; }
		public static bool GetKey(KeyCode key) { return s_KeysDown.Contains(key); }
		/// <summary>
		/// True for as long as the key is in the set, unlike Unity, where GetKeyDown is true only
		/// in the frame the key goes down.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

		internal static void Clear()
		{
			s_Touches.Clear();
			s_KeysDown.Clear();
			s_MouseHeld = s_MouseDown = s_MouseUp = false;
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback s_LogCallback;
		internal static bool s_Created;

		public static string persistentDataPath
		{
			get
			{
				if (!s_Created) { Directory.CreateDirectory(Engine.s_DataPath); s_Created = true; }
				return Engine.s_DataPath;
			}
		}
		/// <summary>
		/// Always Android, whatever machine runs it; Unity returns the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; } = -1;

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				if (c.Name == "") c = CultureInfo.CurrentCulture;
				switch (c.TwoLetterISOLanguageName)
				{
					case "iv": // the invariant culture (LANG=C): a device always has a language
					case "en": return SystemLanguage.English;
					case "fr": return SystemLanguage.French;
					case "de": return SystemLanguage.German;
					case "it": return SystemLanguage.Italian;
					case "nb":
					case "nn":
					case "no": return SystemLanguage.Norwegian;
					case "es": return SystemLanguage.Spanish;
					case "sv": return SystemLanguage.Swedish;
					// Languages not listed, Chinese and Japanese among them, come out Unknown in
					// this stub, though Unity would name them.
					default: return SystemLanguage.Unknown;
				}
			}
		}

		/// <summary>
		/// Only writes a log line; Unity hands the URL to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
		public static void Quit() { Engine.s_QuitRequested = true; }
	}

	public static class SystemInfo
	{
		// Stable for a data folder: 32 hex digits, as on Android.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(Engine.s_DataPath)));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	// String-keyed store; loaded from <persistentDataPath>/playerprefs.txt at first use, written there on Save.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
				{
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int eq = line.IndexOf('=');
						if (eq > 0) s_Values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
					}
				}
				return s_Values;
			}
		}
		internal static void Forget() { s_Values = null; }

		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static int GetInt(string key, int defaultValue = 0) { int v; return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static float GetFloat(string key, float defaultValue = 0f) { float v; return float.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}
	}

	// One line on standard output per message, and the message to the registered log callback.
	public static class Debug
	{
		public static void Log(object message) { Write(message, "", LogType.Log); }
		/// <summary>
		/// The context object is dropped; Unity uses it to point at that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(message, "", LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(message, "", LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception); }

		static bool s_InCallback;
		static void Write(object message, string stackTrace, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			Console.WriteLine(prefix + text);
			if (type == LogType.Exception)
				foreach (string frame in stackTrace.Split('\n'))
					if (frame.Trim().Length > 0 && !frame.Contains("System.Reflection.") && !frame.Contains("UnityEngine.Engine.")) Console.WriteLine(frame.TrimEnd());
			Application.LogCallback cb = Application.s_LogCallback;
			if (cb != null && !s_InCallback)
			{
				s_InCallback = true;
				try { cb(text, stackTrace, type); }
				finally { s_InCallback = false; }
			}
		}
	}
}

namespace UnityEngine.iOS
{
	public enum DeviceGeneration
	{
		Unknown = 0, iPhone4 = 8, iPad2Gen = 10, iPhone4S = 11, iPad3Gen = 12, iPhone5 = 13, iPadMini1Gen = 15,
		iPad4Gen = 16, iPhone5C = 17, iPhone5S = 18, iPadAir1 = 19, iPadMini2Gen = 20, iPhone6 = 21, iPhone6Plus = 22,
		iPadMini3Gen = 23, iPadAir2 = 24, iPhoneUnknown = 10001, iPadUnknown = 10002
	}
}
