// Stand-in for the Unity GCM plugin (push): Register calls the registered callback with a local id; the plugin's receiver object
// (GCMReceiver) takes what the native side sends with UnitySendMessage, such as a push as JSON, and hands it to the callbacks.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class GCM
{
	static string m_RegistrationId;
	internal static Action<string> m_OnRegistered, m_OnUnregistered, m_OnError;
	internal static Action<Dictionary<string, object>> m_OnMessage;
	internal static Action<int> m_OnDeleteMessages;

	public static void Initialize()
	{
		Debug.Log("GCM.Initialize");
		if (GameObject.Find("GCMReceiver") == null)
			new GameObject("GCMReceiver").AddComponent<GCMReceiver>();
	}

	public static void Register(params string[] senderIds)
	{
		m_RegistrationId = "local-gcm-registration";
		Debug.Log("GCM.Register: " + string.Join(",", senderIds));
		if (m_OnRegistered != null) m_OnRegistered(m_RegistrationId);
	}

	public static bool IsRegistered() { return m_RegistrationId != null; }
	public static string GetRegistrationId() { return m_RegistrationId; }

	public static void SetRegisteredCallback(Action<string> callback) { m_OnRegistered = callback; }
	public static void SetUnregisteredCallback(Action<string> callback) { m_OnUnregistered = callback; }
	public static void SetErrorCallback(Action<string> callback) { m_OnError = callback; }
	public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { m_OnMessage = callback; }
	public static void SetDeleteMessagesCallback(Action<int> callback) { m_OnDeleteMessages = callback; }
}

// The receiver the native side reaches, e.g. `send GCMReceiver OnMessage {"content_text":"Alice beat you","pack_id":"2"}`.
public class GCMReceiver : MonoBehaviour
{
	// The push's fields as a dictionary, in their order: text as text, other values as written.
	public void OnMessage(string json)
	{
		Dictionary<string, object> table = new Dictionary<string, object>();
		using (JsonDocument message = JsonDocument.Parse(json))
			foreach (JsonProperty field in message.RootElement.EnumerateObject())
				table[field.Name] = field.Value.ValueKind == JsonValueKind.String ? field.Value.GetString() : field.Value.GetRawText();
		if (GCM.m_OnMessage != null) GCM.m_OnMessage(table);
	}

	public void OnError(string errorId) { if (GCM.m_OnError != null) GCM.m_OnError(errorId); }
	public void OnUnregistered(string registrationId) { if (GCM.m_OnUnregistered != null) GCM.m_OnUnregistered(registrationId); }
	public void OnDeleteMessages(string total) { if (GCM.m_OnDeleteMessages != null) GCM.m_OnDeleteMessages(int.Parse(total)); }
}
