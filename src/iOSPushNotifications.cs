/*
 * Parses a comma-separated push payload of key=value parts and copies its "content_text" message
 * and "pack_id" number into Game's beaten-message record.
 */
using UnityEngine;

public class iOSPushNotifications : MonoBehaviour
{
	
	private void CheckNotifications()
	{
	}
	
	public void GetFacebookBeatenMessage(string _message)
	{
		string[] _messageparts = _message.Split(',');
		for(int i=0;i<_messageparts.Length;i++)
		{
			if(_messageparts[i].IndexOf("content_text",System.StringComparison.OrdinalIgnoreCase) != -1)
			{
				// Splitting into at most two parts keeps any further '=' inside the message text.
				string[] _messages = _messageparts[i].Split(new char[] { '=' }, 2);
				Game.Instance.m_BeatenMessage.m_Message = _messages[1];
				Util.Log(this,"Found Message: "+Game.Instance.m_BeatenMessage.m_Message);
			}
			if(_messageparts[i].IndexOf("pack_id",System.StringComparison.OrdinalIgnoreCase) != -1)
			{
				string[] _messages = _messageparts[i].Split('=');
				Game.Instance.m_BeatenMessage.m_PackID = int.Parse(_messages[1]);
				Util.Log(this,"Found Pack ID: "+Game.Instance.m_BeatenMessage.m_PackID);
			}
		}
	}
	
}
