// Stand-in for the Facebook Unity SDK 6.x (global FB, namespace Facebook): a local user from FB_USER_ID / FB_USER_NAME, friends from FacebookFriends.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Facebook;
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod { GET }

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);

	public class FBResult
	{
		public FBResult(string text, string error) { Text = text; Error = error; }

		public string Text { get; private set; }
		public string Error { get; private set; }
	}
}

public static class FB
{
	static bool m_IsLoggedIn;

	public static bool IsLoggedIn { get { return m_IsLoggedIn; } }

	/// <summary>Logs out, so a test starts with no session.</summary>
	public static void Reset() { m_IsLoggedIn = false; }
	public static string UserId { get { return m_IsLoggedIn ? Setting("FB_USER_ID", "100000000000001") : ""; } }
	public static string AccessToken { get { return m_IsLoggedIn ? "local-access-token" : ""; } }
	public static DateTime AccessTokenExpiresAt { get; private set; }

	static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
	{
		Debug.Log("FB.Init");
		if (onInitComplete != null) onInitComplete();
	}

	/// <summary>
	/// Logs in at once, with no login dialog, unlike the SDK, whose Login prompts the user and may
	/// fail or be cancelled.
	/// </summary>
	public static void Login(string scope, FacebookDelegate callback)
	{
		m_IsLoggedIn = true;
		AccessTokenExpiresAt = DateTime.Now.AddDays(60);
		Debug.Log("FB.Login: " + scope + " as " + UserId);
		if (callback != null) callback(new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + UserId + "\"}", null));
	}

	// Answers "/me?fields=...", "/me/friends..." and "/ID/picture" (an http URL that WWW fetches); other paths answer an Error.
	public static void API(string query, HttpMethod method, FacebookDelegate callback)
	{
		Debug.Log("FB.API: " + method + " " + query);
		string path = query.Replace("https://graph.facebook.com", "").Split('?')[0].TrimEnd('/');
		if (!path.StartsWith("/")) path = "/" + path;
		FBResult result;
		if (!m_IsLoggedIn)
			result = new FBResult("", "not logged in");
		else if (path == "/me")
			result = new FBResult(JsonSerializer.Serialize(new Dictionary<string, string> { { "id", UserId }, { "name", Setting("FB_USER_NAME", "Local Player") } }), null);
		else if (path == "/me/friends")
			result = new FBResult(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FacebookFriends.json")), null);
		else if (path.EndsWith("/picture"))
			result = new FBResult("{\"data\":{\"url\":\"http://graph.facebook.com" + path + "\"}}", null);
		else
			result = new FBResult("", "no answer for " + path);
		if (callback != null) callback(result);
	}

	public static void AppRequest(string message, string[] to, string title, FacebookDelegate callback)
	{
		// Answers at once with no request dialog, where the SDK shows one to the player.
		Debug.Log("FB.AppRequest: " + title + ": " + message);
		if (callback != null) callback(new FBResult("{\"request\":\"local-request\"}", null));
	}

	public static class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
			// Only logged here; the SDK sends the event to Facebook.
			Debug.Log("FB.AppEvents.LogEvent: " + logEvent + " " + valueToSum);
		}

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
		{
			Debug.Log("FB.AppEvents.LogPurchase: " + logPurchase + " " + currency);
		}
	}
}
