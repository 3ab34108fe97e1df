/*
 * Holds the message text and pack id parsed from push messages; the pack id starts at -1.
 */
using UnityEngine;

public class CBeatenMessage
{
	public string
		m_Message = string.Empty;
	
	public int
		m_PackID = -1;
}
