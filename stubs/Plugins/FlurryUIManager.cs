// Stand-in for the Flurry analytics manager: events are logged, the retention triggers are held.
using UnityEngine;

public class FlurryUIManager
{
	public static FlurryUIManager Instance = new FlurryUIManager();

	public bool m_Trigger1DRetention, m_Trigger7DRetention, m_Trigger28DRetention;

	public void LogEvent(string eventName) { Debug.Log("FlurryUIManager.LogEvent: " + eventName); }
}
