// Stand-in for ELAN (Easy Local Android Notifications): send() keeps the id in ELANManager.currentNotificationIDs and logs the fire date and text.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum EnumTimeType { Second, Minute, Hour, Day }

public class ELANNotification
{
	public int ID, delay, repetition;
	public string title, message;
	public EnumTimeType delayTypeTime;
	public bool useSound, useVibration;

	DateTime? m_FireDate;

	public void setFireDate(DateTime date) { m_FireDate = date; }

	/// <summary>
	/// Only records the id and logs, where ELAN schedules a real Android notification.
	/// </summary>
	public void send()
	{
		DateTime fire = m_FireDate ?? DateTime.Now.Add(delayTypeTime == EnumTimeType.Second ? TimeSpan.FromSeconds(delay)
			: delayTypeTime == EnumTimeType.Minute ? TimeSpan.FromMinutes(delay)
			: delayTypeTime == EnumTimeType.Hour ? TimeSpan.FromHours(delay) : TimeSpan.FromDays(delay));
		ELANManager.currentNotificationIDs.Add(ID);
		Debug.Log("ELAN notification " + ID + " at " + fire + ": " + title + ": " + message);
	}
}

public static class ELANManager
{
	public static List<int> currentNotificationIDs = new List<int>();

	public static void CancelLocalNotification(int id)
	{
		currentNotificationIDs.Remove(id);
		Debug.Log("ELAN notification " + id + " cancelled");
	}
}
