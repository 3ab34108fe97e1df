/*
 * Runs the game's top-level loop as a singleton: Start sets up analytics, cameras, logging, saved
 * preferences, retention flags and lives. FixedUpdate then polls a free-booster timer and advances
 * the _STATE machine. The game waits in Loading until CheckOrientation has sized the 2D camera,
 * passes through TitleScreen to MainGame, where a Game_Main is created and updated, and returns
 * from GameOver to TitleScreen. Graphics load lazily once the atlas manager exists, and the panels
 * class is updated alongside. Update also tracks an averaged frame rate and the 2D camera's
 * frustum planes.
 */
using UnityEngine;

public class Game : MonoBehaviour 
{
	public enum _GameLevel
	{
		Easy,
		Medium,
		Hard,
	};
	
	public _GameLevel 
		m_GameLevel;
	
	public _GameLevel
		GameLevel
	{
		get { return m_GameLevel; }
		set { m_GameLevel = value; }
	}

	private bool
		m_InitialisedGameGraphics = false;

	[HideInInspector]
	public Texture2D
		m_FairyIcon;

	[HideInInspector]
	public Texture2D
		m_FairySpeechBubble;

	[HideInInspector]
	public fenrolio.Atlas_Image
		m_3Stars;

	[HideInInspector]
	public fenrolio.Atlas_Image
		m_2Stars;

	[HideInInspector]
	public fenrolio.Atlas_Image
		m_1Star;

	[HideInInspector]
	public fenrolio.Atlas_Image
		m_LockedStars;

	[HideInInspector]
	public fenrolio.Atlas_Image
		m_GreenCage;

	[HideInInspector]
	public fenrolio.Atlas_Image
		m_SmallFlower;

	/// <summary>
	/// Called from every Update until it gets past the first check: it does nothing while the atlas
	/// manager is missing, then loads the fairy textures and atlas images and creates the panels
	/// class through Util.InitialiseClass.
	/// </summary>
	private void InitialiseGraphics()
	{
		if(fenrolio.CAtlasManager.Instance != null)
			m_InitialisedGameGraphics = true;
		else
			return;
	
		m_FairyIcon = 
			Resources.Load<Texture2D>( "textures/fairy/fairy_handup" );
		
		m_FairySpeechBubble = 
			Resources.Load<Texture2D>( "textures/fairy/fairy_bubble" );

		m_3Stars = fenrolio.CAtlasManager.Instance.Image( "map_3stars.png", false );
		m_2Stars = fenrolio.CAtlasManager.Instance.Image( "map_2stars.png", false );
		m_1Star = fenrolio.CAtlasManager.Instance.Image( "map_1stars.png", false );
		m_GreenCage = fenrolio.CAtlasManager.Instance.Image( "locked.png", false );
		m_LockedStars = fenrolio.CAtlasManager.Instance.Image( "locked_stars.png", false );
		m_SmallFlower = fenrolio.CAtlasManager.Instance.Image( "popup/postgame/small_flower.png", false );

		m_GamePanels = (CGame_Panels)Util.InitialiseClass( new CGame_Panels() );
	}

	public void
		ShowGraphics( bool _value )
	{
	}

	private void 
		UpdateGraphics()
	{
		Util.UpdateClass( m_GamePanels );
	}

	/// <summary>
	/// Runs after the state switch in FixedUpdate; the side map is updated only while the main game
	/// is showing a panel or playing.
	/// </summary>
	private void
		FixedUpdateGraphics()
	{
		Util.FixedUpdateClass( m_GamePanels );

		if(Instance.Main != null)
		{
			if(Instance.Main.State == Game_Main._State.ShowingPanel ||
			   Instance.Main.State == Game_Main._State.Playing)
			{
				if(Instance.Main.m_Map != null)
				{
					Instance.Main.m_Map.UpdateSideMap();
				}
			}
		}
	}
	
	private void 
		DestroyGraphics()
	{
		Util.DestroyClass( m_GamePanels );
	}

	// - Singleton -
	private static Game m_Instance = null;

	public static Game Instance
	{
		get { return m_Instance; }
	}
	// -----
	
	public bool m_AllowOnScreenLogging = true;

	private Logging m_pLogging;

	public Logging
		Log
	{
		get { return m_pLogging; }
	}

	public GameObject m_Camera2D;
	public GameObject m_Camera3D;

	public GameObject
		Camera2D
	{
		get { return m_Camera2D; }
	}

	public GameObject
		Camera3D
	{
		get { return m_Camera3D; }
	}

	public Camera m_Camera2DComponent;
	private Camera m_Camera3DComponent;
	public Camera m_ParticleCamera;

	public Camera
		Camera2DComponent
	{
		get { return m_Camera2DComponent; }
	}

	public Camera
		Camera3DComponent
	{
		get { return m_Camera3DComponent; }
	}

	private Game_Title m_pTitle;
	private Game_Main m_pMain;

	public Game_Title
		Title
	{
		get { return m_pTitle; }
	}

	public Game_Main
		Main
	{
		get { return m_pMain; }
	}

	// - State Machinge For The Game -
	public enum _STATE
	{
		None,
		Loading,
		TitleScreen,
		MainGame,
		PreGameDialog,
		GameOver,
		PostScore,
	};

	/// <summary>
	/// Starts in Loading; Update leaves it only after FoundScreenSize turns true, which happens in
	/// CheckOrientation.
	/// </summary>
	public _STATE
		m_State = _STATE.Loading;

	public _STATE
		State
	{
		get { return m_State; }
		set { m_State = value; }
	}

	public bool
		AllowOnScreenLogging
	{
		get { return m_AllowOnScreenLogging; }
		set { m_AllowOnScreenLogging = value; }
	}
	//
	
	private Material 
		m_UIMaterial;

	public Material
		UIMaterial
	{
		get { return m_UIMaterial; }
	}

	/// <summary>
	/// Written by GCMInspector.GetFacebookBeatenMessage when a push message carries content_text or
	/// pack_id lines.
	/// </summary>
	[HideInInspector]
	public
		CBeatenMessage
		m_BeatenMessage = new CBeatenMessage();

	// --- Facebook ---------------------------------------------------
	private bool 
		m_StartInitialiseFacebook = false;
	
	public bool
		StartInitialiseFacebook
	{
		get { return m_StartInitialiseFacebook; }
		set { m_StartInitialiseFacebook = value; }
	}
	// ----------------------------------------------------------------

	// --- Debugging --------------------------------------------------
	public CDebug
		m_DebugInfo = null;
		

	public CDebug
		DebugInfo
	{
		set { m_DebugInfo = value; }
		get { return m_DebugInfo; }
	}
	// ----------------------------------------------------------------

	// --- Options -------------------------
	private CPlayerPrefs
		m_PlayerPrefsClass = null;

	public CPlayerPrefs
		PlayerPrefsClass
	{
		get { return m_PlayerPrefsClass; }
		set { m_PlayerPrefsClass = value; }
	}
	// -------------------------------------

	// Loading Text
	private GameObject 
		m_LoadingText = null;


	public GameObject
		LoadingText
	{
		set { m_LoadingText = value; }
		get { return m_LoadingText; }
	}
	//

	private GameObject
		m_ChargedParticles = null;

	public GameObject
		ChargedParticles
	{
		set { m_ChargedParticles = value; }
		get { return m_ChargedParticles; }
	}

	private CGame_Panels
		m_GamePanels = null;

	public CGame_Panels
		GamePanels
	{
		get { return m_GamePanels; }
		set { m_GamePanels = value; }
	}

	private bool
		m_HasFocus = false;

	public bool
		HasFocus
	{
		get { return m_HasFocus; }
		set { m_HasFocus = value; }
	}

	// --- Assets ------------------------------------------------------------------------------------------
	public void
		DestroyAssets()
	{
		DestroyGraphics();

		Resources.UnloadUnusedAssets();
	}
	//
	
	private float
		m_CheckedForFreeBoosterTimer = 5.0f;	

	void 
		Awake()
	{
		Application.targetFrameRate = 60;
	}

	private void
		HandleLog( string _message, string _stackTrace, LogType _type )
	{
		Util.Log( this, _message );
	}

	void 
		Start () 
	{
		m_Instance = this;

		// Initialize Google Analytics
		GoogleAnalyticsV4.instance.StartSession();

		// Routes every Unity log message through HandleLog into Util.Log.
		Application.RegisterLogCallback( new Application.LogCallback( HandleLog ) );

		if(m_Camera2D != null)
		{
			m_Camera2DComponent = m_Camera2D.GetComponent<Camera>();
		}

		if(m_Camera3D != null)
		{
			m_Camera3DComponent = m_Camera3D.GetComponent<Camera>();
		}

		m_UIMaterial = 
			(Material)Resources.Load( "materials/uimaterial" );

		m_DebugInfo = new CDebug();
		m_DebugInfo.Initialise();

		m_pLogging = new Logging();

		m_pTitle = null;

		// Finds the scene object by name and hides it at once; it stays reachable through
		// ChargedParticles.
		m_ChargedParticles = GameObject.Find( "ChargedParticles" );
		m_ChargedParticles.SetActive( false );

		m_PlayerPrefsClass = new CPlayerPrefs();
		m_PlayerPrefsClass.Initialise();
		m_PlayerPrefsClass.AddValue( "lives", CPlayerPrefs._Type.eString, CMetaData.Instance.MaxLives.ToString(), CPlayerPrefs._Overwrite.Always );
		m_PlayerPrefsClass.AddValue( "sfx", CPlayerPrefs._Type.eString, "1", CPlayerPrefs._Overwrite.Always );
		m_PlayerPrefsClass.AddValue( "music", CPlayerPrefs._Type.eString, "1", CPlayerPrefs._Overwrite.Always );
		
		// ratethisapp is written only when missing, so a stored value is kept across starts.
		if(!m_PlayerPrefsClass.KeyExists( "ratethisapp" ))
			m_PlayerPrefsClass.SetKeyValue( "ratethisapp", "1" );

		m_PlayerPrefsClass.Save();

		// Check For Flurry Metrics
		CheckFlurryDates();

		// Get Lives From PlayerPrefs.
		CPlayerPrefs.CUserData live_total = m_PlayerPrefsClass.GetValue( "lives" );
		// int.Parse throws if the stored lives text is not an integer. The clamp keeps lives in 0
		// to MaxLives+1: with MaxLives 5, a stored 9 becomes 6 and -2 becomes 0.
		CMetaData.Instance.Lives = int.Parse( live_total.Value );
		CMetaData.Instance.Lives = Mathf.Clamp( CMetaData.Instance.Lives, 0, CMetaData.Instance.MaxLives+1 );

		StartGameTimer();
	}

	/// <summary>
	/// On first run, stores the current time as the install date with counter 0; later runs parse
	/// the stored date back. The counter records which retention stages (1, 7 and 28 days) have
	/// fired, so each FlurryUIManager trigger is set at most once, and the new counter is saved at
	/// the end.
	/// </summary>
	void
		CheckFlurryDates()
	{
		System.DateTime installdate = new System.DateTime();
		int installdatecounter = -1;

		// IstInstallDataFirstStartFlurryEvent
		if(!m_PlayerPrefsClass.KeyExists( "installdata" ))
		{
			System.DateTime _now = System.DateTime.Now;
			m_PlayerPrefsClass.AddValue( "installdata", CPlayerPrefs._Type.eString, _now.ToString(), CPlayerPrefs._Overwrite.Always );
			m_PlayerPrefsClass.AddValue( "installdatacounter", CPlayerPrefs._Type.eString, "0", CPlayerPrefs._Overwrite.Always );
			m_PlayerPrefsClass.Save();

			installdate = _now;
		}
		else
		{
			string _currentdate = m_PlayerPrefsClass.GetKeyValue( "installdata" );
			// DateTime.Parse throws if the stored text cannot be read as a date.
			installdate = System.DateTime.Parse( _currentdate );
		}

		installdatecounter = (int.Parse( m_PlayerPrefsClass.GetKeyValue( "installdatacounter" ) ));

		System.DateTime _curr = System.DateTime.Now;
		System.TimeSpan _diff = _curr - installdate;
		// The checks fall through, so one start can fire several stages. With counter 0 and an
		// install 10 days old, the 1 and 7 day triggers are both set, the counter ends at 2, and
		// the 28 day check fails.
		if(installdatecounter < 1) // 1
		{
			if(_diff.TotalDays >= 1)
			{
				installdatecounter = 1;
				FlurryUIManager.Instance.m_Trigger1DRetention = true;
			}
		}

		if(installdatecounter < 2) // 7
		{
			if(_diff.TotalDays >= 7)
			{
				installdatecounter = 2;
				FlurryUIManager.Instance.m_Trigger7DRetention = true;
			}
		}

		if(installdatecounter < 3) // 28
		{
			if(_diff.TotalDays >= 28)
			{
				installdatecounter = 3;
				FlurryUIManager.Instance.m_Trigger28DRetention = true;
			}
		}

		m_PlayerPrefsClass.SetKeyValue( "installdatacounter", installdatecounter.ToString() );
		m_PlayerPrefsClass.Save();
	}

	/// <summary>
	/// Clears the flag that the free-booster check sets again whenever the stored time has passed.
	/// </summary>
	public void
		DisableBooster()
	{
		CMetaData.Instance.FreeBooster = false;
	}

	void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed time step, so this counts physics
		// time.
		m_CheckedForFreeBoosterTimer -= Time.deltaTime;
		if(m_CheckedForFreeBoosterTimer <= 0.0f)
		{
			m_CheckedForFreeBoosterTimer = 5.0f;

			// Check For Free Booster
			bool _found = m_PlayerPrefsClass.KeyExists( "freebooster_datetime3" );
			// With no stored time, the next free-booster time becomes now plus
			// m_MinsForFreeBooster minutes; it is saved and a local notification is scheduled for
			// it.
			if(!_found)
			{
				System.DateTime _dt = System.DateTime.Now;
				_dt = _dt.AddMinutes( CLocalNotificationManager.Instance.m_MinsForFreeBooster );
				m_PlayerPrefsClass.AddValue( "freebooster_datetime3", CPlayerPrefs._Type.eString, _dt.ToString(), CPlayerPrefs._Overwrite.Always );
				m_PlayerPrefsClass.Save();

				System.DateTime _ndt = System.DateTime.Now;
				_ndt = _ndt.AddMinutes( CLocalNotificationManager.Instance.m_MinsForFreeBooster );

				CLocalNotificationManager.Instance.AddFreeBoosterNotification( 
					System.DateTime.Now, 
					CLocalNotificationManager.TimeDelayType.Minutes, 
					(int)CLocalNotificationManager.Instance.m_MinsForFreeBooster, 
					false, 
					_ndt );
			}
			else
			{
				string _fbc = m_PlayerPrefsClass.GetKeyValue( "freebooster_datetime3" );
				System.DateTime _now = System.DateTime.Now;
				System.DateTime _then = System.Convert.ToDateTime( _fbc );
				System.TimeSpan _diff = _now - _then;
				// FreeBooster is set whenever the stored time has passed. Only the first passing
				// check in a run moves the stored time forward from its old value rather than from
				// now, and schedules one more notification. For example, a stored 10:00, the time
				// 10:45 and 30 minutes give 10:30, which is still in the past.
				if(_diff.TotalMinutes > 0)
				{
					CMetaData.Instance.FreeBooster = true;

					// Check To Send Another Notification
					if(!m_FreeBoosterNotificationSent)
					{
						_then = _then.AddMinutes( CLocalNotificationManager.Instance.m_MinsForFreeBooster );
						m_PlayerPrefsClass.SetKeyValue( "freebooster_datetime3", _then.ToString() );

						CLocalNotificationManager.Instance.AddFreeBoosterNotification( 
							_then, 
							CLocalNotificationManager.TimeDelayType.Minutes, 
							(int)CLocalNotificationManager.Instance.m_MinsForFreeBooster, 
							false, 
							_then );

						m_FreeBoosterNotificationSent = true;
					}
				}
			}
		}

		switch(m_State)
		{
			case _STATE.Loading: // Show The Loading Image
				break;

			case _STATE.TitleScreen:
				if(m_pMain != null)
				{
					m_pMain.Destroy();
					m_pMain = null;
				}

				// With no title object, the saved preferences are reloaded. An sfx or music value
				// of "0" mutes that channel and any other value sets full volume, then the state
				// moves on to MainGame.
				if(m_pTitle == null)
				{
					// Load Playerprefs Data
					m_PlayerPrefsClass.Load();

					// SFX?
					CPlayerPrefs.CUserData _userdata = Instance.PlayerPrefsClass.GetValue( "sfx" );
					if(_userdata.Value == "0")
					{
						CAudioManager.Instance.SFXVolume = 0;
					}
					else
					{
						CAudioManager.Instance.SFXVolume = 1.0f;
					}

					// Music?
					_userdata = Instance.PlayerPrefsClass.GetValue( "music" );
					if(_userdata.Value == "0")
					{
						CAudioManager.Instance.MusicVolume = 0;
					}
					else
					{
						CAudioManager.Instance.MusicVolume = 1.0f;
					}

					SetState( _STATE.MainGame );
				}
				else
				{
					m_pTitle.FixedUpdate();
				}

				break;

			case _STATE.PreGameDialog:
				SetState( _STATE.MainGame );
				break;

			case _STATE.MainGame:
				if(m_pTitle != null)
				{
					m_pTitle.Destroy();
					m_pTitle = null;
				}

				// The main game is created and gets its first fixed update in the same tick.
				if(m_pMain == null)
				{
					m_pMain = new Game_Main();
					m_pMain.Initialise();
					m_pMain.FixedUpdate();
				}
				else
				{
					// Destroy Loading Text?
					m_pMain.FixedUpdate();
					// While LoadingText is null, the 3D camera background turns black and the
					// scene is searched for the loading text, which is hidden and destroyed before
					// unused assets are removed. A destroyed Unity object compares equal to null,
					// so this branch runs again on later ticks.
					if(Instance.LoadingText == null)
					{
						Instance.Camera3DComponent.backgroundColor = 
							new Color( 0.0f, 0.0f, 0.0f, 1.0f );

						// Find Loading Text
						Instance.LoadingText = GameObject.Find( "LoadingText" );
						if(Instance.LoadingText != null)
						{
							Instance.LoadingText.SetActive( false );
							Destroy( Instance.LoadingText );
							Util.RemoveUnusedAssets();
						}
					}
				}		

				break;

			// Both cameras return to the origin before the title screen state is entered.
			case _STATE.GameOver:

				// Set The Cameras To Reset Positions
				Instance.Camera2D.transform.position = new Vector3( 0, 0, 0 ); 
				Instance.Camera3D.transform.position = new Vector3( 0, 0, 0 );

				// Set For The Titlescreen
				SetState( _STATE.TitleScreen );

				break;
		}

		FixedUpdateGraphics();
	}

	void Update ()
	{
		if(!m_InitialisedGameGraphics)
			InitialiseGraphics();

		UpdateGameTimer();

		if(m_Camera2DComponent != null)
		{
			// Recomputed every frame and exposed through CameraPlanes.
			m_Planes = GeometryUtility.CalculateFrustumPlanes( m_Camera2DComponent );
		}

		switch(m_State)
		{
			case _STATE.Loading: // Show The Loading Image
				// FoundScreenSize stays false until CheckOrientation runs.
				if(Instance.FoundScreenSize)
				{
					SetState( _STATE.TitleScreen );
				}
				break;

			case _STATE.TitleScreen:
				// Assets are Loaded in FixedUpdate!
				break;

			case _STATE.MainGame:
				if(m_pMain != null)
				{
					m_pMain.Update();
				}
				break;

			case _STATE.GameOver:
				break;
		}

		UpdateGraphics();
	}

	void OnGUI() 
	{
		// The log is drawn only during Repaint events, since OnGUI also runs for layout and input
		// events.
		if(Instance.AllowOnScreenLogging)
		if(Event.current.type == EventType.Repaint && m_pLogging != null)
		{
			m_pLogging.Render();
		}
	}

	/// <summary>
	/// Every change is logged; the new state is acted on by the next FixedUpdate or Update switch.
	/// </summary>
	public void 
		SetState( _STATE _state )
	{
		Util.Log( this,  "Set State: " + _state );
		m_State = _state;
	}

	public void
		OnScreenMessageLog( string _message )
	{
		Util.Log( this, _message );
	}

	private void OnApplicationQuit()
	{
		Util.DestroyClass( m_GamePanels );

		m_DebugInfo.Destroy();
		m_DebugInfo = null;

		if(m_PlayerPrefsClass != null)
		{
			m_PlayerPrefsClass.Destroy();
			m_PlayerPrefsClass = null;
		}
	}

	/// <summary>
	/// Losing focus resets the map's pause variables when a main game with a map exists; regaining
	/// focus only records the flag.
	/// </summary>
	private void OnApplicationFocus( bool _focusStatus )
	{
		m_HasFocus = _focusStatus;
		if(!m_HasFocus)
		{
			if(Instance != null)
			{
				if(Instance.Main != null)
				{
					if(Instance.Main.m_Map != null)
					{
						Instance.Main.m_Map.ResetPauseVariables();
					}
				}
			}
		}
	}

	private bool
		m_IsPaused;

	/// <summary>
	/// Pausing stops the Google Analytics session and resuming starts a new one, pairing with the
	/// session started in Start.
	/// </summary>
	void OnApplicationPause(bool pauseState) 
	{
		m_IsPaused = pauseState;

		if (!m_IsPaused) 
		{
			// Google Analytics
			GoogleAnalyticsV4.instance.StartSession();
		} 
		else 
		{
			// Google Analytics
			GoogleAnalyticsV4.instance.StopSession();
		}
	}

	public bool m_DisableLoggingApartFromEditor = false;

	// --- FrameRate Stuff ---
	private float 
		accum = 0;

	private int 
		frames = 0;

	private float 
		timeleft;

	private float 
		prevTime;

	private int 
		m_FPS;

	private float
		m_FrameTick;

	public float
		FrameTick
	{
		get { return m_FrameTick; }
		set { m_FrameTick = value; }
	}

	private float
		m_ActualFrameTick;

	public float
		ActualFrameTick
	{
		get { return m_ActualFrameTick; }
		set { m_ActualFrameTick = value; }
	}

	private void 
		StartGameTimer()
	{
		timeleft = updateInterval;
		prevTime = updateInterval;
	}

	/// <summary>
	/// Averages timeScale/deltaTime over windows of updateInterval seconds. At a steady 60 frames
	/// per second with timeScale 1, 30 frames each add 60, so accum is 1800 and m_FPS becomes
	/// 1800/30 = 60 when the 0.5 second window ends. prevTime takes timeleft before the
	/// subtraction, so FrameTick equals this frame's deltaTime.
	/// </summary>
	private void 
		UpdateGameTimer()
	{
		prevTime = timeleft;

		timeleft -= Time.deltaTime;
		accum += Time.timeScale/Time.deltaTime;
		frames += 1;

		m_FrameTick = prevTime - timeleft;
		if( timeleft <= 0.0f )
		{
			m_FPS = (int)(accum/frames);
			timeleft = updateInterval;
			accum = 0;
			frames = 0;
		}
	}

	public bool
		m_ShowFPS = false;

	private void
		ShowFPS()
	{
		if(m_ShowFPS)
		{
			GUI.Label(m_FPSRect, "FPS: " + m_FPS.ToString());
		}
	}
	// -----------------------

	private bool
		m_FreeBoosterNotificationSent = false;

	// --- Random Stuff ---

	private Rect
		m_FPSRect = new Rect( Screen.width-90, 10, 100, 100 );

    /// <summary>
    /// Length in seconds of each FPS averaging window.
    /// </summary>
    private float
        updateInterval = 0.5f;
	
	//

	// --- Orientation To Resize For Camera ---
	public float m_fDesignedWidth = 1024f;
	public float m_fDesignedHeight = 768f;

	private Plane[] m_Planes;

	public Plane[]
		CameraPlanes
	{
		get { return m_Planes; }
	}

	private ScreenOrientation 
		m_Orientation;

	public ScreenOrientation
		Orientation
	{
		get { return m_Orientation; }
	}

	private float m_NewSize = 1.0f;
	
	public float
		NewSize
	{
		get { return m_NewSize; }
	}

	private float
		m_ActualSize;

	public float
		ActualSize
	{
		get { return m_ActualSize; }
	}

	// ----------------------------------------
	public bool
		m_FoundSizeSize = false;

	public bool
		FoundScreenSize
	{
		get { return m_FoundSizeSize; }
	}

	private float
		m_CameraWidth;
	
	public float
		CameraWidth
	{
		get { return m_CameraWidth; }
	}
	
	public float
		m_CameraHeight;
	
	public float
		CameraHeight
	{
		get { return m_CameraHeight; }
	}

	private void
		StartScreenScale()
	{
		// With the default design height, NewSize becomes 768/2 = 384.
		m_NewSize = m_fDesignedHeight/2.0f;
	}
	
	/// <summary>
	/// Fits the design width to the screen width. On a 1920 by 1080 screen with the 1024 by 768
	/// design and override 1, the ratio is 1024/1920, so the orthographic size is 1080 × 0.533 / 2
	/// = 288. That gives camera height 576, width 576 × 1.78 ≈ 1024 and m_CameraMultiplier 576/768
	/// = 0.75. It also sets FoundScreenSize, which lets Update leave Loading.
	/// </summary>
	public bool
		CheckOrientation(float _scaleoverride)
	{
		float _other = m_fDesignedWidth / Screen.width;

		Instance.m_Camera2DComponent.orthographicSize = (Screen.height * _other)/2.0f * _scaleoverride;

		if(m_ParticleCamera != null)
		{
			// The particle camera gets the same orthographic size as the 2D camera.
			m_ParticleCamera.orthographicSize = Instance.m_Camera2DComponent.orthographicSize;
		}

		m_CameraHeight = 2.0f * Instance.m_Camera2DComponent.orthographicSize;
		m_CameraWidth = m_CameraHeight * Instance.m_Camera2DComponent.aspect;

		m_CameraMultiplier = (m_CameraHeight / m_fDesignedHeight);
		m_FoundSizeSize = true;
		return true;
	}
	
	//

	public float
		m_CameraMultiplier = 1.0f;
	//
}
