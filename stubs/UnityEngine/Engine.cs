// Stand-in for the Unity engine (UnityEngine): the frame loop, message dispatch, coroutines and the typed commands (not a Unity type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> s_Objects = new List<GameObject>();
		internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static List<Coroutine> s_Coroutines = new List<Coroutine>();
		static Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		static bool s_FirstFrameDone;
		internal static bool s_QuitRequested;

		internal static int s_Width = EnvInt("GAME_SCREEN_WIDTH", 1536);
		internal static int s_Height = EnvInt("GAME_SCREEN_HEIGHT", 2048);
		internal static string s_DataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), ".gamedata");

		// As Unity's runtime on Android, numbers and dates are read and written in the invariant culture;
		// the machine's culture (LANG) reaches the game as the device language only (systemLanguage, Locale).
		static Engine() { CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture; }

		static int EnvInt(string name, int fallback)
		{
			int v;
			return int.TryParse(Environment.GetEnvironmentVariable(name), out v) && v > 0 ? v : fallback;
		}

		public static void Configure(int width, int height, string persistentDataPath)
		{
			s_Width = width;
			s_Height = height;
			s_DataPath = persistentDataPath;
			Application.s_Created = false;
			PlayerPrefs.Forget();
		}

		// A clean slate: no objects, time zero, no input, PlayerPrefs reloaded at next use, no log callback.
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray()) { go.m_Destroyed = true; foreach (Component c in go.m_Components) c.m_Destroyed = true; }
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			Resources.s_Loaded.Clear();
			Input.Clear();
			Time.s_Time = 0;
			Time.s_FrameCount = 0;
			Time.timeScale = 1f;
			PlayerPrefs.Forget();
			Application.s_LogCallback = null;
			Event.current = null;
			s_FirstFrameDone = false;
			s_QuitRequested = false;
		}

		static bool Live(MonoBehaviour b) { return !b.m_Destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		// One frame: Start for new components, FixedUpdate, Update, coroutines, OnGUI; then time moves on 1/60 s.
		public static void Frame()
		{
			Time.s_FrameCount++;
			for (int i = 0; i < s_Behaviours.Count; i++)
			{
				MonoBehaviour b = s_Behaviours[i];
				// Awake runs here just before Start, in the first frame the component is live;
				// Unity calls Awake as soon as an active object is loaded or created, before any
				// Start.
				if (!b.m_Started && Live(b)) { b.DoAwake(); b.m_Started = true; Invoke(b, "Start", null); }
			}
			if (!s_FirstFrameDone) { s_FirstFrameDone = true; Broadcast("OnApplicationFocus", true); }
			// FixedUpdate runs exactly once per frame here, where Unity runs it as many times as
			// fixed time steps fit the elapsed time, possibly none.
			Broadcast("FixedUpdate", null);
			StepCoroutines(true);
			Broadcast("Update", null);
			StepCoroutines(false);
			// OnGUI gets a single Repaint event per frame, where Unity calls it several times a
			// frame, with a Layout event first and one call per input event.
			Event.current = new Event { type = EventType.Repaint };
			Broadcast("OnGUI", null);
			Event.current = null;
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			Time.s_Time += Time.deltaTime;
		}

		// Sends a message to every live, started component in the order they were added.
		public static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Started && Live(b)) Invoke(b, message, arg);
		}

		// Calls a method of that name (any access) with no argument or the one given; exceptions are logged as Unity does.
		internal static bool Invoke(MonoBehaviour target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, arg == null ? 0 : 1);
			if (m == null) return false;
			try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}

		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			MethodInfo m;
			if (s_Methods.TryGetValue((type, name + argc), out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (c.Name == name && c.GetParameters().Length == argc) { m = c; break; }
			s_Methods[(type, name + argc)] = m;
			return m;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			string typeName = routine.GetType().Name;
			int lt = typeName.IndexOf('<'), gt = typeName.IndexOf('>');
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = lt >= 0 && gt > lt ? typeName.Substring(lt + 1, gt - lt - 1) : typeName };
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Coroutines)
				if (co.m_Owner == (object)owner && (methodName == null || co.m_MethodName == methodName)) co.m_Done = true;
		}

		// Runs the routine to its next yield and notes what it waits for.
		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { co.m_Done = true; return; }
			object y = co.m_Routine.Current;
			co.m_YieldFrame = Time.s_FrameCount;
			if (y is IEnumerator) y = StartCoroutine(co.m_Owner, (IEnumerator)y);
			if (y is WaitForSeconds) co.m_WaitUntil = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
			co.m_Wait = y;
		}

		static void StepCoroutines(bool fixedPhase)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done) continue;
				if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Done = true; continue; }
				object w = co.m_Wait;
				bool ready;
				if (w is WaitForFixedUpdate) ready = fixedPhase && co.m_YieldFrame < Time.s_FrameCount;
				else if (fixedPhase) ready = false;
				else if (w is WaitForSeconds) ready = Time.s_Time >= co.m_WaitUntil;
				else if (w is WWW) ready = ((WWW)w).isDone;
				else if (w is Coroutine) ready = ((Coroutine)w).m_Done;
				else ready = co.m_YieldFrame < Time.s_FrameCount;
				if (ready) Advance(co);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// Runs one typed command; false on quit (or after Application.Quit).
		public static bool Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return !s_QuitRequested;
			string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string cmd = p[0].ToLowerInvariant();
			try
			{
				switch (cmd)
				{
					case "wait":
						int n = int.Parse(p[1]);
						for (int i = 0; i < n && !s_QuitRequested; i++) Frame();
						break;
					case "tap":
						Vector2 at = new Vector2(F(p[1]), F(p[2]));
						TouchFrame(TouchPhase.Began, at, Vector2.zero);
						TouchFrame(TouchPhase.Ended, at, Vector2.zero);
						break;
					case "drag":
						Vector2 from = new Vector2(F(p[1]), F(p[2])), to = new Vector2(F(p[3]), F(p[4]));
						int steps = int.Parse(p[5]);
						Vector2 last = from;
						TouchFrame(TouchPhase.Began, from, Vector2.zero);
						for (int i = 1; i <= steps; i++)
						{
							Vector2 at2 = from + (to - from) * ((float)i / steps);
							TouchFrame(TouchPhase.Moved, at2, at2 - last);
							last = at2;
						}
						TouchFrame(TouchPhase.Ended, to, to - last);
						break;
					case "key":
						Input.s_KeysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true));
						Frame();
						Input.s_KeysDown.Clear();
						break;
					case "send":
						string[] parts = line.Split((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
						Send(parts[1], parts[2], parts.Length > 3 ? parts[3] : "");
						Frame();
						break;
					case "pause":
						Broadcast("OnApplicationPause", true);
						Broadcast("OnApplicationFocus", false);
						break;
					case "resume":
						Broadcast("OnApplicationPause", false);
						Broadcast("OnApplicationFocus", true);
						break;
					case "quit":
						return false;
					default:
						Console.WriteLine("Unknown command: " + line);
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
			{
				Console.WriteLine("Bad command: " + line);
			}
			return !s_QuitRequested;
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static void TouchFrame(TouchPhase phase, Vector2 position, Vector2 delta)
		{
			Input.s_Touches.Clear();
			Input.s_Touches.Add(new Touch { fingerId = 0, phase = phase, position = position, deltaPosition = delta, tapCount = 1, deltaTime = Time.s_DeltaTime });
			Input.s_MousePosition = position;
			Input.s_MouseDown = phase == TouchPhase.Began;
			Input.s_MouseUp = phase == TouchPhase.Ended;
			Input.s_MouseHeld = phase != TouchPhase.Ended;
			Frame();
			Input.Clear();
		}

		// Calls the public one-string method on each component of the named object that has it.
		static void Send(string objectName, string method, string text)
		{
			GameObject go = GameObject.Find(objectName);
			if (go == null) { Console.WriteLine("No object: " + objectName); return; }
			foreach (Component c in go.m_Components.ToArray())
			{
				MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
				if (m == null) continue;
				try { m.Invoke(c, new object[] { text }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}

		// Sends OnApplicationQuit to every live component.
		public static void Quit() { Broadcast("OnApplicationQuit", null); }

		// Runs commands until quit or the end of input, then OnApplicationQuit.
		public static void Run(TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null)
				if (!Execute(line)) break;
			Quit();
		}
	}
}
