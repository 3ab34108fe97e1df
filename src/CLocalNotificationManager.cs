/*
 * Schedules device notifications through ELAN and keeps pending life refills as records in
 * numbered player-pref slots "notification_1" upward, so that lives come back when their timers
 * run out. Once Game's PlayerPrefsClass exists, FixedUpdate resets the slots. After that, every
 * m_CheckTimer seconds it tops up refill records until lives plus pending refills reach the
 * maximum, then checks slots 1 to 9 for expired records. Each record is a comma-separated string
 * of id, delaytype, delay and date fields, written by Add and read back by position. An expired
 * record is emptied, which frees its slot, and it grants one life.
 */
using UnityEngine;
using System;

public class CLocalNotificationManager : MonoBehaviour
{
	
	/// <summary>
	/// Add stores a unit as its position here, Seconds as 0 up to Days as 3.
	/// </summary>
	public enum TimeDelayType
	{
		Seconds,
		Minutes,
		Hours,
		Days
	}
	
	private static CLocalNotificationManager m_Instance = null;
	
	private CPlayerPrefs.CUserData m_Data;
	
	/// <summary>
	/// Number of slots scanned by most slot loops; the periodic count and expiry checks only cover
	/// slots 1 to 9.
	/// </summary>
	public int m_MaxPlayerPrefNotifications = 20;
	bool m_IsPlayerPrefsLoadedAndChecked = false;
	
	public float m_CheckTimer = 1.0f;
	
	/// <summary>
	/// Minutes one life takes to refill; AddMessage truncates it to whole minutes.
	/// </summary>
	public float m_LifeTimerMins = 5.0f;
	
	float m_InternalCheckNotificationTimer = 0.0f;
	
	public string m_PackTitle = string.Empty;
	public float m_MinsForFreeBooster = 5;
	
	public void SendLocalNotification()
	{
	}
	/// <summary>
	/// Picks one of six localized texts at random, since Random.Range(0,6) gives 0 to 5. It
	/// schedules that text as a free-booster notification firing at _boosterdatetime, without
	/// storing a player-pref record.
	/// </summary>
	public void AddFreeBoosterNotification(DateTime _datetime, TimeDelayType _type, int _delay, bool _first, DateTime _boosterdatetime)
	{
		Util.Log(this,string.Empty);
		string _text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER1");
		int _rand = UnityEngine.Random.Range(0,6);
		if(_rand == 0){_text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER1");}
		if(_rand == 1){_text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER2");}
		if(_rand == 2){_text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER3");}
		if(_rand == 3){_text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER4");}
		if(_rand == 4){_text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER5");}
		if(_rand == 5){_text = CLocalizedStrings.Instance.Get("STRING_FREE_BOOSTER6");}
		if(_first)
		{
			Add("Match The Pics",_text,_datetime, _delay, _type,false,true, _boosterdatetime);
		}
		else
		{
			
			Add("Match The Pics",_text,_datetime, _delay, _type,false,true, _boosterdatetime);
		}
	}
	
	/// <summary>
	/// Stores a record when _addtoplayerprefs is set, then builds and sends one ELAN notification
	/// with sound and vibration.
	/// </summary>
	public void Add(string _title, string _message, DateTime _newdatetime,int _delay,TimeDelayType _type, bool _addtoplayerprefs, bool _freebooster, DateTime _boosterdatetime)
	{
		
		if(_addtoplayerprefs)
		{
			string _string = string.Empty;
			int _delaytype = 0;
			if(_type == TimeDelayType.Seconds)
			{
				_delaytype = 0;
			}
			else
			if(_type == TimeDelayType.Minutes)
			{
				_delaytype = 1;
			}
			else
			if(_type == TimeDelayType.Hours)
			{
				_delaytype = 2;
			}
			else
			if(_type == TimeDelayType.Days)
			{
				_delaytype = 3;
			}
			// A record looks like "id:0,delaytype:1,delay:5,date:<now>". The parsers read delay
			// from field 2 and the date from field 3 after its five-character "date:" prefix, so
			// the field order must stay. The date is written with DateTime's default text and read
			// back with DateTime.Parse.
			_string = "id:"+0+",delaytype:"+_delaytype+",delay:"+_delay;
			_string += ",date:"+_newdatetime;
			AddPlayerPrefNotification(_string);
		}
		
		ELANNotification _newMessage = new ELANNotification();
		_newMessage.message = _message;
		_newMessage.title = _title;
		_newMessage.repetition = 0;
		_newMessage.delay = _delay;
		// This runs after the record above was saved, so the slot just filled is no longer empty;
		// the ID is the next empty existing slot, or 0 if there is none.
		int _id = GetNextUsableNotificationID();
		if(_freebooster)
		{
			// Free-booster IDs fall from 50 to 9999, outside the below-10 range that AddMessage
			// cancels.
			_id = UnityEngine.Random.Range(50,10000);
		}
		_newMessage.ID = _id;
		
		if(_type == TimeDelayType.Seconds)
		{
			_newMessage.delayTypeTime = EnumTimeType.Second;
		}
		else
		if(_type == TimeDelayType.Minutes)
		{
			_newMessage.delayTypeTime = EnumTimeType.Minute;
		}
		else
		if(_type == TimeDelayType.Hours)
		{
			_newMessage.delayTypeTime = EnumTimeType.Hour;
		}
		else
		if(_type == TimeDelayType.Days)
		{
			_newMessage.delayTypeTime = EnumTimeType.Day;
		}
		// Only free-booster notifications get an explicit fire date; the others rely on delay and
		// delayTypeTime.
		if(_freebooster)
		{
			_newMessage.setFireDate(_boosterdatetime);
		} 
		
		_newMessage.useSound = true;
		_newMessage.useVibration = true;
		
		_newMessage.send();
		
		Util.Log(this,"Android: Send Notification to ELAN");
	}
	public float LifeTimer
	{
		get{return m_LifeTimerMins;}
	}
	public static CLocalNotificationManager Instance
	{
		get{return m_Instance;}
	}
	// Use this for initialization
	void Start ()
	{
		m_Instance = this;
		m_InternalCheckNotificationTimer = m_CheckTimer;
	}
	
	void FixedUpdate ()
	{
		
		// Slot loading waits until Game's PlayerPrefsClass exists and runs once; the periodic
		// checks start only after it.
		if(m_IsPlayerPrefsLoadedAndChecked == false)
		{
			if(Game.Instance.PlayerPrefsClass != null)
			{
				LoadPlayerPrefNotifications();
				m_IsPlayerPrefsLoadedAndChecked = true;
			}
		}
		else
		{
			m_InternalCheckNotificationTimer -= Time.deltaTime;
			if(m_InternalCheckNotificationTimer <= 0.0f)
			{
				CheckAndAddNotificationMessage();
				m_InternalCheckNotificationTimer = m_CheckTimer;
				
				for(int i=1;i<10;i++)
				{
					CheckForPlayerPrefNotification(i);
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps adding refill records until current lives plus pending records reach MaxLives,
	/// recounting each pass because each AddMessage stores one more. With 2 lives, MaxLives 5 and
	/// nothing pending, three records are added and the fourth pass exits. The limiter caps the
	/// loop at 20 passes.
	/// </summary>
	void CheckAndAddNotificationMessage()
	{
		
		int _lives = CMetaData.Instance.Lives;
		
		bool _exit = false;
		int _limiter = 20;
		do
		{
			int _total = 0;
			for(int i=1;i<10;i++)
			{
				m_Data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
				// Only a record containing "delaytype:" counts as pending; cleared slots hold
				// empty strings.
				if(m_Data != null)
				if(m_Data.Value.IndexOf("delaytype:",System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					_total ++;
				}
			}
			if(_lives+_total < CMetaData.Instance.MaxLives)
			{
				DateTime _newdatetime = DateTime.Now;
				AddMessage(LifeTimer,_newdatetime);
			}
			else
			{
				_exit = true;
			}
			_limiter--;
			if(_limiter <= 0)
			{
				_limiter = 0;
				_exit = true;
			}
		}
		while(_exit == false);
	}
	
	/// <summary>
	/// Cancels scheduled ELAN notifications whose IDs are below 10, then schedules and records a
	/// refill delayed _timer minutes; the cast drops fractions, so 5.5 becomes 5.
	/// </summary>
	void AddMessage(double _timer, DateTime _newdatetime)
	{
		string _message = CLocalizedStrings.Instance.Get("STRING_LIFE_REFILLED");
		for(int i=0;i<ELANManager.currentNotificationIDs.Count;i++)
		{
			if(ELANManager.currentNotificationIDs[i] < 10)
			{
				ELANManager.CancelLocalNotification(ELANManager.currentNotificationIDs[i]);
			}
		}
		Instance.Add("Match The Pics",_message,_newdatetime,(int)_timer,CLocalNotificationManager.TimeDelayType.Minutes,true,false,System.DateTime.Now);
	}
	
	/// <summary>
	/// Writes into the first slot that is missing or empty, saves, and stops; when every slot is
	/// full, nothing is recorded.
	/// </summary>
	void AddPlayerPrefNotification(string _notification)
	{
		CPlayerPrefs.CUserData _data = null;
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
			if(_data == null)
			{
				Game.Instance.PlayerPrefsClass.AddValue ("notification_"+i,CPlayerPrefs._Type.eString,_notification, CPlayerPrefs._Overwrite.Always);
				Game.Instance.PlayerPrefsClass.Save();
				return;
			}
			else
			{
				if(_data.Value.Length == 0)
				{
					Game.Instance.PlayerPrefsClass.SetValue("notification_"+i,CPlayerPrefs._Type.eString,_notification);
					Game.Instance.PlayerPrefsClass.Save();
					
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Removes the slot entirely, whereas ClearPlayerPrefNotification keeps it with an empty value
	/// so that scans treat it as free.
	/// </summary>
	void DeletePlayerPrefNotification(CPlayerPrefs.CUserData _data)
	{
		
		Game.Instance.PlayerPrefsClass.Delete(_data.ValueLabel);
		Game.Instance.PlayerPrefsClass.Save();
	}
	
	void ClearPlayerPrefNotification(CPlayerPrefs.CUserData _data)
	{
		
		Game.Instance.PlayerPrefsClass.SetValue(_data.ValueLabel,CPlayerPrefs._Type.eString,string.Empty);
		Game.Instance.PlayerPrefsClass.Save();
	}
	
	/// <summary>
	/// Writes an empty string into every slot with the Always option and saves, so the scans that
	/// follow find each slot present.
	/// </summary>
	void LoadPlayerPrefNotifications()
	{
		
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			Game.Instance.PlayerPrefsClass.AddValue ("notification_"+i,CPlayerPrefs._Type.eString, string.Empty, CPlayerPrefs._Overwrite.Always);
			
		}
		Game.Instance.PlayerPrefsClass.Save();
	}
	
	/// <summary>
	/// Missing slots are skipped here, unlike in AddPlayerPrefNotification; 0 means no empty slot
	/// was found.
	/// </summary>
	int GetNextUsableNotificationID()
	{
		CPlayerPrefs.CUserData _data = null;
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
			if(_data != null)
			if(_data.Value.Length == 0)
			{
				return i;
			}
		}
		return 0;
	}
	
	public int PlayerPrefUsedCount()
	{
		CPlayerPrefs.CUserData _data = null;
		int _count = 0;
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
			if(_data != null && _data.Value.Length > 0)
			{
				_count++;
			}
		}
		return _count;
	}
	void CheckForPlayerPrefNotification(int _id)
	{
		CPlayerPrefs.CUserData _data = null;
		_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+_id);
		if(_data != null)
		{
			string[] _splitnotification = _data.Value.Split(',');
			if(_splitnotification.Length > 1)
			{
				ProcessPlayerPrefNotification(_data, _splitnotification);
			}
		}
		
	}
	
	/// <summary>
	/// Counts records whose delaytype field equals _id. It reads Value directly, so it expects
	/// every slot to exist, as after LoadPlayerPrefNotifications.
	/// </summary>
	public int UserDataNotificationCount(int _id)
	{
		int _count = 0;
		CPlayerPrefs.CUserData _data = null;
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
			if(_data.Value.Length > 0)
			{
				string[] _splitnotification = _data.Value.Split(',');
				string[] _splitdelaytype = _splitnotification[1].Split(':');
				int _delaytype = int.Parse(_splitdelaytype[1]);
				if(_delaytype == _id)
				{
					_count++;
				}
				
			}
		}
		return _count;
	}
	/// <summary>
	/// Reports through _datetime the latest finish time among records still in the future. The span
	/// must exceed zero, so finished records never win, and _datetime stays as passed when none are
	/// pending. The return value is _tempdata, which stays null.
	/// </summary>
	public CPlayerPrefs.CUserData GetFurthestFinishedUserDataTimeForNotificationType(ref DateTime _datetime)
	{
		
		TimeSpan _greatesttimespan = new TimeSpan();
		CPlayerPrefs.CUserData _data = null;
		CPlayerPrefs.CUserData _tempdata = null;
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
			if(_data.Value.Length > 0)
			{
				string[] _splitnotification = _data.Value.Split(',');
				string[] _delay = _splitnotification[2].Split(':');
				string _datestring = _splitnotification[3].Substring(5);
				// The refill finishes at the saved date plus the delay read as minutes.
				DateTime _messagedatetime = DateTime.Parse(_datestring).AddMinutes(int.Parse(_delay[1]));
				TimeSpan _timer_gone = _messagedatetime - DateTime.Now;
				if(_timer_gone > _greatesttimespan)
				{
					_datetime = _messagedatetime;
					_greatesttimespan = _timer_gone;
				}
				
			}
		}
		return _tempdata;
	}
	
	/// <summary>
	/// Finds the record with the earliest saved date and sets _timeleft to the seconds until it
	/// finishes. For a record saved 120 seconds ago with delay 5, that is -120 + 300 = 180. The
	/// return value stays null.
	/// </summary>
	public CPlayerPrefs.CUserData GetEarlistFinishedUserDataTimeForNotificationType(int _id, ref double _timeleft)
	{
		
		// 99 hours, 99 minutes and 99 seconds is a starting bound that any record saved in the
		// past beats.
		TimeSpan _timerleft = new TimeSpan(99,99,99);
		CPlayerPrefs.CUserData _data = null;
		CPlayerPrefs.CUserData _tempdata = null;
		for(int i=1;i<=m_MaxPlayerPrefNotifications;i++)
		{
			_data = Game.Instance.PlayerPrefsClass.GetValue ("notification_"+i);
			if(_data.Value.Length > 0)
			{
				string[] _splitnotification = _data.Value.Split(',');
				string[] _delay = _splitnotification[2].Split(':');
				string _datestring = _splitnotification[3].Substring(5);
				DateTime _messagedatetime = DateTime.Parse(_datestring);
				TimeSpan _timer_gone = _messagedatetime - DateTime.Now;
				if(_timer_gone < _timerleft)
				{
					_timeleft = _timer_gone.TotalSeconds;
					_timeleft = _timeleft + ((int.Parse(_delay[1]))*60f);
					_timerleft = _timer_gone;
				}
				
			}
		}
		return _tempdata;
	}
	
	/// <summary>
	/// The finish time is the saved date plus the delay in minutes. A record saved at 10:00 with
	/// delay 5 expires on the first check after 10:05, and its slot is emptied before the life is
	/// granted.
	/// </summary>
	void ProcessPlayerPrefNotification(CPlayerPrefs.CUserData _data, string[] _items)
	{
		
		string _datestring = _items[3].Substring(5);
		
		string[] _delay = _items[2].Split(':');
		
		DateTime _serversenddate = DateTime.Parse (_datestring);
		_serversenddate = _serversenddate.AddMinutes((int.Parse(_delay[1])));
		
		TimeSpan _timer_gone = (DateTime.Now - _serversenddate);
		
		if(_timer_gone.TotalSeconds > 0)
		{
			ClearPlayerPrefNotification(_data);
			PlayerPrefNotificationExpired(_data);
		}
	}
	
	void PlayerPrefNotificationExpired(CPlayerPrefs.CUserData _data)
	{
		// Clamping keeps a full life count at MaxLives. The value is saved as text under "lives",
		// and the display refreshes only when Game.Instance.Main exists.
		CMetaData.Instance.Lives++;
		CMetaData.Instance.Lives = Mathf.Clamp(CMetaData.Instance.Lives,0,CMetaData.Instance.MaxLives);
		Game.Instance.PlayerPrefsClass.SetValue("lives",CPlayerPrefs._Type.eString,CMetaData.Instance.Lives.ToString());
		Game.Instance.PlayerPrefsClass.Save();
		if(Game.Instance.Main != null)
		{
			Game.Instance.Main.UpdateLives();
		}
	}
}
