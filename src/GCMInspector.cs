using UnityEngine;
using System.Collections.Generic;

public class GCMInspector : MonoBehaviour
{
	/// <summary>
	/// These IDs are passed to GCM.Register.
	/// </summary>
	public string[] m_GoogleProjectIDs = { "" };
	
	private string m_DeviceToken = "";
	public enum _State
	{
		Initialise,
		Register,
		GetID,
		Finished,
	};

	private _State m_State;

	private bool
		m_IsRegisterd;

	public bool 
		IsRegistered
	{
		get { return GCM.IsRegistered(); }
	}

	/// <summary>
	/// Returns "-1" while not registered.
	/// </summary>
	public string
		DeviceToken
	{
		get 
		{ 
			if(GCM.IsRegistered())
				return GCM.GetRegistrationId();

			return "-1";
		}
	}

	static private GCMInspector m_Instance = null;

	public static GCMInspector
		Instance
	{
		get { return m_Instance; }
		set { m_Instance = value; }
	}

	void Start()
	{
		m_Instance = this;

		GCM.Initialize();
		GCM.SetErrorCallback( ( string errorId ) => {
			Game.Instance.OnScreenMessageLog( "GCM.SetErrorCallback" );
		});
	

		// Flattens the message into "key=value" lines, which GetFacebookBeatenMessage splits
		// back on new lines and the first '='; a comma in a value stays in it.
		GCM.SetMessageCallback( ( Dictionary<string, object> table ) => {

			string _values = string.Empty;
			foreach(string key in table.Keys)
			{
				_values += key + "=" + table[key] + "\n";
			}

			Game.Instance.OnScreenMessageLog( "GCM.SetMessageCallback" );
			GetFacebookBeatenMessage( _values );
		});

		GCM.SetRegisteredCallback( ( string registrationId ) => {
			Game.Instance.OnScreenMessageLog( "GCM.SetRegisteredCallback" );
		});

		GCM.SetUnregisteredCallback( ( string registrationId ) => {
			Game.Instance.OnScreenMessageLog( "GCM.SetUnregisteredCallback" );
		}); 

		GCM.SetDeleteMessagesCallback( ( int total ) => {
			Game.Instance.OnScreenMessageLog( "GCM.SetDeleteMessagesCallback" );
		});
	}

	void FixedUpdate()
	{
		switch(m_State)
		{
			case _State.Initialise:
				m_State = _State.Register;
				break;

			// Stays in Register until NetworkTest reports internet access, then registers only
			// once.
			case _State.Register:
				if(NetworkTest.Instance != null)
				{
					if(NetworkTest.Instance.DoWeHaveInternetAccess)
					{
						Util.Log( this, 
						         "We have Internet Connection, so let's continue with the GCM" );
						
						// Register to the list of google project IDs
						GCM.Register( m_GoogleProjectIDs );
						m_State = _State.GetID;
					}
				}
				break;

			case _State.GetID:

				Util.Log( this, 
				         "RegisterID: " + GCM.GetRegistrationId() );
				
				m_State = _State.Finished;
				break;

			case _State.Finished:

				break;
		}
	}

	/// <summary>
	/// Keys match by case-insensitive substring, and later matches overwrite earlier ones. The
	/// message is the rest of its line after the first '=', the pack id the part up to any next '='.
	/// A part with no '=' throws, and int.Parse throws on a non-integer pack_id.
	/// </summary>
	public void
		GetFacebookBeatenMessage(string _message)
	{
		// Android Version
		string[] _tsplit = _message.Split( new char[] { '\n' } );
		for(int i = 0; i < _tsplit.Length; ++i)
		{
			if(_tsplit[i].IndexOf( "content_text", System.StringComparison.OrdinalIgnoreCase ) != -1)
			{
				string[] _mesg = _tsplit[i].Split( new char[] { '=' }, 2 );
				Game.Instance.m_BeatenMessage.m_Message = _mesg[1];
				Util.Log( this, "Found Message: " + Game.Instance.m_BeatenMessage.m_Message );
			}
			
			if(_tsplit[i].IndexOf( "pack_id", System.StringComparison.OrdinalIgnoreCase ) != -1)
			{
				string[] _packid = _tsplit[i].Split( new char[] { '=' } );
				Game.Instance.m_BeatenMessage.m_PackID = int.Parse( _packid[1] );
				Util.Log( this, "Found Pack ID: " + Game.Instance.m_BeatenMessage.m_PackID );
			}
		}
	}
}
