// Stand-in for the Unity GCM plugin (push): Register calls the registered callback with a local id; no messages arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GCM
{
	static string m_RegistrationId;
	static Action<string> m_OnRegistered;

	public static void Initialize() { Debug.Log("GCM.Initialize"); }

	public static void Register(params string[] senderIds)
	{
		m_RegistrationId = "local-gcm-registration";
		Debug.Log("GCM.Register: " + string.Join(",", senderIds));
		if (m_OnRegistered != null) m_OnRegistered(m_RegistrationId);
	}

	public static bool IsRegistered() { return m_RegistrationId != null; }
	public static string GetRegistrationId() { return m_RegistrationId; }

	public static void SetRegisteredCallback(Action<string> callback) { m_OnRegistered = callback; }
	public static void SetUnregisteredCallback(Action<string> callback) { }
	public static void SetErrorCallback(Action<string> callback) { }
	public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { }
	public static void SetDeleteMessagesCallback(Action<int> callback) { }
}
