// Stand-in for the AdX tracking plugin: the app-open report is logged.
using UnityEngine;

public static class AdXTracking
{
	public static void reportAppOpen(string clientId, string appId, string extra)
	{
		Debug.Log("AdXTracking.reportAppOpen: " + appId);
	}
}
