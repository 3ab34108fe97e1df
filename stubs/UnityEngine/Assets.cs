// Stand-in for the Unity engine (UnityEngine): Resources (files beside the program), WWW (disk or HttpClient) and the Android JNI classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Assets come from <AppContext.BaseDirectory>/Resources; a path names a file without its extension.
	public static class Resources
	{
		internal static Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			string leaf = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			List<string> files = new List<string>(Directory.GetFiles(dir));
			files.Sort(StringComparer.Ordinal);
			foreach (string file in files)
			{
				string name = Path.GetFileName(file);
				if (Path.GetFileNameWithoutExtension(name) != leaf && name != leaf) continue;
				Object asset;
				if (!s_Loaded.TryGetValue(file, out asset))
				{
					asset = LoadFile(file);
					if (asset == null) continue;
					s_Loaded[file] = asset;
				}
				if (type.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}

		static Object LoadFile(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset;
			switch (ext)
			{
				case ".xml":
				case ".txt":
				case ".json":
				case ".bytes":
				case ".csv":
					asset = new TextAsset { m_Bytes = File.ReadAllBytes(file) };
					break;
				case ".png":
				case ".jpg":
					Texture2D tex = new Texture2D(0, 0);
					tex.LoadImage(File.ReadAllBytes(file));
					asset = tex;
					break;
				case ".wav":
				case ".ogg":
				case ".mp3":
					// Yields an empty clip with no samples, while Unity's Resources.Load decodes
					// the audio file into the clip.
					asset = new AudioClip();
					break;
				case ".mat":
					// A material asset carries its texture; a blank one stands in for it.
					asset = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(4, 4) { name = name } };
					break;
				case ".prefab":
					// Gives an empty object named after the file, with none of the components or
					// children a prefab loaded by Unity's Resources.Load would carry.
					asset = new GameObject(name, false);
					break;
				default:
					return null;
			}
			asset.name = name;
			return asset;
		}

		/// <summary>
		/// Frees nothing here, where Unity unloads assets that no object references; Unity's
		/// version also returns an AsyncOperation, while this one returns nothing.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	// A download: local paths and file:// read at once; http(s) through one shared HttpClient, which goes through
	// HttpClient.DefaultProxy (from HTTP_PROXY / HTTPS_PROXY); a new client is made when that proxy is replaced.
	public class WWW : IDisposable
	{
		static HttpClient s_Client;
		static System.Net.IWebProxy s_Proxy;
		volatile bool m_Done;
		byte[] m_Bytes;
		string m_Error;
		Texture2D m_Texture;

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				if (s_Client == null || s_Proxy != HttpClient.DefaultProxy) { s_Proxy = HttpClient.DefaultProxy; s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) }; }
				Task.Run(() => Fetch(url));
				return;
			}
			try { m_Bytes = File.ReadAllBytes(url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url); }
			catch (Exception e) { m_Error = e.Message; }
			m_Done = true;
		}

		async Task Fetch(string address)
		{
			try
			{
				using (HttpResponseMessage response = await s_Client.GetAsync(address))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) { m_Error = e.Message; }
			m_Done = true;
		}

		public string url { get; private set; }
		public bool isDone { get { return m_Done; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done && m_Bytes != null ? m_Bytes : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(bytes); }
				return m_Texture;
			}
		}
		/// <summary>
		/// Does nothing, where Unity's Dispose stops a running download and frees its data; here an
		/// http fetch still runs to its end.
		/// </summary>
		public void Dispose() { }
	}

	// No device here: java.util.Locale answers from the machine's culture; AdvertisingIdClient's getAdvertisingIdInfo(..).getId()
	// answers the device's advertising id, made once and kept under persistentDataPath; any other class answers "" for strings,
	// an empty Java object for objects, else default.
	public class AndroidJavaObject : IDisposable
	{
		internal string m_ClassName;

		public AndroidJavaObject(string className, params object[] args) { m_ClassName = className.Replace('/', '.'); }

		const string AdIdClient = "com.google.android.gms.ads.identifier.AdvertisingIdClient";
		bool IsLocale { get { return m_ClassName == "java.util.Locale"; } }

		public T Call<T>(string methodName, params object[] args)
		{
			if (IsLocale && methodName == "getDisplayCountry" && typeof(T) == typeof(string)) return (T)(object)DisplayCountry();
			if (m_ClassName == AdIdClient + "$Info" && methodName == "getId" && typeof(T) == typeof(string)) return (T)(object)AdvertisingId();
			return Default<T>();
		}
		public void Call(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (IsLocale && methodName == "getDefault" && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.util.Locale");
			if (m_ClassName == AdIdClient && methodName == "getAdvertisingIdInfo" && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(AdIdClient + "$Info");
			return Default<T>();
		}
		public void CallStatic(string methodName, params object[] args) { }
		public T GetStatic<T>(string fieldName) { return Default<T>(); }
		public T Get<T>(string fieldName) { return Default<T>(); }
		public void Dispose() { }

		static T Default<T>()
		{
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
			return default(T);
		}

		static string AdvertisingId()
		{
			string path = Path.Combine(Application.persistentDataPath, "advertising-id.txt");
			if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString());
			return File.ReadAllText(path);
		}

		static string DisplayCountry()
		{
			try
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				if (c.Name == "" || c.IsNeutralCulture) return "";
				return new RegionInfo(c.Name).DisplayName;
			}
			catch (ArgumentException) { return ""; }
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
