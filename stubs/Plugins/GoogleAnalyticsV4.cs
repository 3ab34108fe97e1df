// Stand-in for the Google Analytics V4 Unity plugin: each call is logged.
using UnityEngine;

public class GoogleAnalyticsV4
{
	public static GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

	public void StartSession() { Debug.Log("GoogleAnalyticsV4.StartSession"); }
	public void StopSession() { Debug.Log("GoogleAnalyticsV4.StopSession"); }
	public void LogScreen(string title) { Debug.Log("GoogleAnalyticsV4.LogScreen: " + title); }
}
