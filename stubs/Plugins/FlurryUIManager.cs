// Stand-in for the Flurry analytics manager: events are logged, the retention triggers are held and logged when set.
using UnityEngine;

public class FlurryUIManager
{
	public static FlurryUIManager Instance = new FlurryUIManager();

	bool m_1D, m_7D, m_28D;
	public bool m_Trigger1DRetention { get { return m_1D; } set { m_1D = value; Debug.Log("FlurryUIManager.m_Trigger1DRetention: " + value); } }
	public bool m_Trigger7DRetention { get { return m_7D; } set { m_7D = value; Debug.Log("FlurryUIManager.m_Trigger7DRetention: " + value); } }
	public bool m_Trigger28DRetention { get { return m_28D; } set { m_28D = value; Debug.Log("FlurryUIManager.m_Trigger28DRetention: " + value); } }

	public void LogEvent(string eventName) { Debug.Log("FlurryUIManager.LogEvent: " + eventName); }
}
