/// <summary>
/// Shows the out-of-lives pop-up, with two ways to get a life: watching a rewarded video or buying
/// a refill through Unibiller. Initialise builds all quads and labels once into a hidden CGroup,
/// Show loads the large background and starts the slide-on, and Hide frees the background again.
/// Update turns taps into a slide-off plus the chosen action, and hides the panel once the group
/// reports Finished. While lives are below the maximum, FixedUpdate reads the earliest finish time
/// for notification type 0 and closes the pop-up when that time reaches zero.
/// </summary>
public class CBuyLife : CBaseClass
{	
	private UIQuadObject m_PriceCircle;
	private UIQuadObject m_PriceText;
	private UIQuadObject m_Refill;
	private UIQuadObject m_CloseButton;
	private UIQuadObject m_VideoCircle;
	private UIQuadObject m_PlayArrow;
	private UIQuadObject m_VideoRefill;
	private CLargeBitmapFont m_VideoLabel;
	
	/// <summary>
	/// The background batch and material exist only between Show and Hide; a non-null material is
	/// the test for whether to build or free them.
	/// </summary>
	private fenrolio.CQuadBatch	m_Panel = null;	
	private UnityEngine.Material m_PanelMaterial = null;
	private UIQuadObject m_LargePanel;
	private CLargeBitmapFont m_LifesLabel;
	private CLargeBitmapFont m_Description1;
	private CLargeBitmapFont m_Description2;
	
	private CGroup m_PanelGroup;
	
	/// <summary>
	/// Earliest finish time for notification type 0, filled by reference and split below into whole
	/// minutes and seconds.
	/// </summary>
	private double m_TimeLeft = 0.0;
	private int m_MinsLeft; 
	private int m_SecsLeft;
	
    public override void Initialise()
	{       
		base.Initialise();
		
		m_PanelGroup			= (CGroup)Util.InitialiseClass(new CGroup());
		m_VideoCircle = Util.BuildQuad("popup/buyboosters/booster_circle.png",-106.0f, null,new UnityEngine.Vector3(1038,1000), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_VideoCircle);
		
		Util.BuildUniqueQuad (ref m_PlayArrow, (UnityEngine.Texture2D)UnityEngine.Resources.Load("textures/panels/play_arrow"),-120.0f, new UnityEngine.Vector3(1058,995), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_PlayArrow);
		m_PlayArrow.SetSize(new UnityEngine.Vector2(178.33333f, 177.5f));
		
		m_VideoRefill = Util.BuildQuad("popup/buyboosters/ui_price_panel.png", -103.0f, null, new UnityEngine.Vector3(643,1000), enums._ORIGIN.Center );
		m_PanelGroup.Add(m_VideoRefill);
		
		m_PriceCircle = Util.BuildQuad("popup/buyboosters/booster_circle.png",-106.0f, null, new UnityEngine.Vector3(1038,1500), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_PriceCircle);
		
		m_Refill = Util.BuildQuad("popup/buyboosters/ui_price_panel.png", -103.0f, null, new UnityEngine.Vector3(643,1500), enums._ORIGIN.Center );
		m_PanelGroup.Add(m_Refill);
		
		m_PriceText = Util.BuildQuad("popup/continue/money.png",-107.0f, null, new UnityEngine.Vector3(1038,1500), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_PriceText);
		
		m_CloseButton = Util.BuildQuad ("popup/pregame/closebutton.png",-107.0f, null, new UnityEngine.Vector3(1334,430), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_CloseButton);
		
		m_VideoLabel 					= new CLargeBitmapFont();
		m_VideoLabel.Reference( CFontManager.Instance.Find("128BerlinSansFB"), false );
		m_VideoLabel.Colour 			= new UnityEngine.Color(0.847f, 0.3215f, 0.545f, 1f);
		m_VideoLabel.SetDetails( CLocalizedStrings.Instance.Get("STRING_FREELIFE"), new UnityEngine.Vector2(610, 998), 0.65f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -110.0f );
		m_VideoLabel.Hide();
		m_PanelGroup.Add(m_VideoLabel);
		
		m_LifesLabel 					= new CLargeBitmapFont();
		m_LifesLabel.Reference( CFontManager.Instance.Find("128BerlinSansFB"), false );
		m_LifesLabel.Colour 			= new UnityEngine.Color(0.847f, 0.3215f, 0.545f, 1f);
		m_LifesLabel.SetDetails( CLocalizedStrings.Instance.Get("STRING_REFILL"), new UnityEngine.Vector2(610, 1498), 0.65f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -110.0f );
		m_LifesLabel.Hide();
		m_PanelGroup.Add(m_LifesLabel);
		
		m_Description1 					= new CLargeBitmapFont();
		m_Description1.Reference( CFontManager.Instance.Find("72TartineBlack"), false );
		m_Description1.Colour 			= new UnityEngine.Color(0.847f, 0.3215f, 0.545f, 1f);
		m_Description1.SetDetails( CLocalizedStrings.Instance.Get("STRING_OUT_OF_LIVES"), new UnityEngine.Vector2(770, 650), 1.75f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -110.0f );
		m_Description1.Hide();
		m_PanelGroup.Add(m_Description1);
		
		// The whole group starts hidden until Show is called.
		m_PanelGroup.Hide();
		
		m_PanelGroup.FixedUpdate();
		
    }
	
    public override void Update()
	{
		base.Update();
		
		// Each button only starts the group's slide-off; the check at the end of Update hides the
		// panel once that animation completes.
		if( Util.CheckPrevClickState( ref m_CloseButton, CGame_Controller._STATE.Pressing ) )
		{
			CAudioManager.Instance.Add("audio/ingame/ButtonPress",false,true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);		
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
		}
		
		// The handler is attached just before the video starts and detaches itself when called; one
		// left from a tap whose video never played is detached first, so each video grants at most
		// one life.
		if( (Util.CheckPrevClickState( ref m_VideoRefill, CGame_Controller._STATE.Pressing ) == true ) || 
			(Util.CheckPrevClickState( ref m_VideoCircle, CGame_Controller._STATE.Pressing) == true ))
		{
			CAudioManager.Instance.Add("audio/ingame/ButtonPress",false,true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);		
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			AdManagerScript.Instance.videoRewardedShownEvent -= UpdatedLives;
			AdManagerScript.Instance.videoRewardedShownEvent += UpdatedLives;
			AdManagerScript.Instance.showRewardedInterstitial();
			
		}
		
		if(( Util.CheckPrevClickState( ref m_Refill, CGame_Controller._STATE.Pressing) == true ) || 
			(Util.CheckPrevClickState( ref m_PriceCircle, CGame_Controller._STATE.Pressing ) == true))
		{
			CAudioManager.Instance.Add("audio/ingame/ButtonPress",false,true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);		
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			// Buys slot 0 of the purchasable items; the pop-up slides off at the same time,
			// without waiting for the purchase result.
			Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[0], string.Empty);


		}
		
		// Finished is changed to StaticOff at once, so HidePanel is called once per closing.
		if( m_PanelGroup.State == CGroup._AnimState.Finished )
		{
			m_PanelGroup.State = CGroup._AnimState.StaticOff;
			Game.Instance.GamePanels.HidePanel();
		}
	}
	
	/// <summary>
	/// Runs when the rewarded video has been shown. It unhooks itself first, then adds one life
	/// only if the count stays within MaxLives, so 4 of 5 becomes 5 while 5 of 5 is left unchanged.
	/// The new count is saved as a string under "lives".
	/// </summary>
	public void UpdatedLives(  )
	{
		AdManagerScript.Instance.videoRewardedShownEvent -= UpdatedLives;
		if( CMetaData.Instance.Lives +1 <= CMetaData.Instance.MaxLives )
		{	
		CMetaData.Instance.Lives ++;
		Game.Instance.PlayerPrefsClass.SetValue("lives", CPlayerPrefs._Type.eString,CMetaData.Instance.Lives.ToString());
		Game.Instance.PlayerPrefsClass.Save();
		}
	}
	
	
	public override void FixedUpdate()
	{
		
		Util.FixedUpdateClass( m_PanelGroup );	
		
		// The countdown only matters while lives are below the maximum; at full lives the time is
		// not read and the pop-up is not closed automatically.
		if( CMetaData.Instance.Lives < CMetaData.Instance.MaxLives )
		{		
			CLocalNotificationManager.Instance.GetEarlistFinishedUserDataTimeForNotificationType( 0, ref m_TimeLeft );
			
			// For example, 125 gives 2 minutes and 5 seconds; negative values clamp to 0 and both
			// parts are capped at 60.
			m_MinsLeft 	= (int)(m_TimeLeft / 60.0f);
			m_SecsLeft	= (int)(m_TimeLeft % 60.0f);
			
			m_MinsLeft 	= UnityEngine.Mathf.Clamp( m_MinsLeft, 0, 60);
			m_SecsLeft 	= UnityEngine.Mathf.Clamp( m_SecsLeft, 0, 60);
			
			
			// When the time has run out the pop-up slides itself off, unless it is already sliding
			// off or finished, so the state is set only once.
			if( (m_MinsLeft <= 0) && (m_SecsLeft <= 0) && (m_PanelGroup.State != CGroup._AnimState.SlidingOff) && (m_PanelGroup.State != CGroup._AnimState.Finished) )
			{
				m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			}
		}
	}
	
    public override void Destroy()
	{
		base.Destroy();
			
		m_PanelGroup.Remove(m_LargePanel);
		m_PanelMaterial = null;
		fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
		m_Panel = null;
		
		m_PanelGroup.DestroyGroupAssets();
		Util.DestroyClass( m_PanelGroup );
	}
	
	
    public void Hide()
	{
		// Frees the background built by Show, then hides the whole group.
		if( m_PanelMaterial != null )
		{
			m_PanelGroup.Remove(m_LargePanel);
			m_PanelMaterial = null;
			fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
			m_Panel = null;
			UnityEngine.Resources.UnloadUnusedAssets();
		}
		
		m_PanelGroup.Hide();
	}

    public void Show()
	{
		m_PanelGroup.State = CGroup._AnimState.SlidingOn;
		if( m_PanelMaterial == null )
		{
		m_PanelMaterial 		= (UnityEngine.Material)UnityEngine.Resources.Load("materials/MaterialPanel");
			
		m_LargePanel = Util.BuildUniqueQuad( m_PanelMaterial, ref m_Panel, -101, new UnityEngine.Vector3(768, 1024), enums._ORIGIN.Center);
			m_PanelGroup.Add(m_LargePanel);
		}
		
		// Minutes and seconds are computed here the same way as in FixedUpdate, but without
		// clamping.
		CLocalNotificationManager.Instance.GetEarlistFinishedUserDataTimeForNotificationType( 0, ref m_TimeLeft );
		
		m_MinsLeft 	= (int)(m_TimeLeft / 60.0f);
		m_SecsLeft	= (int)(m_TimeLeft % 60.0f);

		
		string _Message = CLocalizedStrings.Instance.Get( "STRING_WAIT" );
		
		m_PanelGroup.Show();
		m_CloseButton.Show();
		m_VideoCircle.Show();
		m_PlayArrow.Show();
		m_VideoRefill.Show();
		m_PriceCircle.Show();
		m_Refill.Show();
		m_PriceText.Show();
	}
}
