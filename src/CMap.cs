/*
 * Builds and runs a vertically scrolling level map: four cloud quads, 24 stalk quads, 44 leaf and
 * 44 button slots laid out as two identical 22-slot copies, and up to 44 CLevelButton objects, one
 * per playable pack in CParse's complete pack list. Initialise must run before Update,
 * FixedUpdate, Show or Hide, because it creates every quad those touch and fills the slot lists
 * that BuildButtons and the leaf code index into. Update turns taps into pack loads, sound toggles
 * and refresh requests, and bounds the swiper to the furthest reached level. FixedUpdate drives
 * pack downloads, the life timer and, through UpdateStalks, the repositioning of stalks, buttons
 * and leaves. Those positioning passes share m_ScrollOffset, copied from CSwiper's negated offset,
 * and treat index i in m_ButtonPositions, m_ButtonPositionsArray and m_LeafPositions as the same
 * map slot.
 */
using fenrolio;
using UnityEngine;
using System;
using System.Collections.Generic;

public class CMap : CBaseClass
{
	#region gameclass
    /// <summary>
    /// Only allocates containers and fixed layout values; no quad exists until Initialise runs. The
    /// offsets and the picture size are in the same half-scale units as the slot positions they are
    /// added to in UpdateButtonPositions.
    /// </summary>
    public CMap()
    {
		m_ButtonPositionsArray	= new List<Vector3>();
		m_ButtonPositions		= new List<CLevelButton>();
		m_PictureOffset			= new Vector3( 0, 100, 0 );
		m_CageOffset			= new Vector3( 0, 90, 0 );
		m_LabelOffset			= new Vector3( 0, 28, 0 );
		m_BackOffset			= new Vector3( 0, 60, 0 );
		m_PictureSize			= new Vector2( 227, 227 );
		m_BlankPosition			= Vector3.zero;

		m_EnableButtonUpdates	= true;

		m_LeafPositions			= new List<CMapLeafPositions>();
		m_OriginalLeafPosition	= new List<Vector3>();
		m_OffsetPosition		= Vector3.zero;
		m_TempPosition			= Vector3.zero;

		m_StalkPosition			= new List<Vector3>();

		// One x shift per stalk quad, matched by index in UpdateStalks; the second twelve values
		// repeat the first twelve, so both halves of the stalk column are shifted alike.
		OFFSETS					= new float[]{ 0.0f, -64f, -104f, -91f, 44f, 80f, -52f, -2f, 56f, 80f, 66f, 32f, 0f, -64f, -104f, -91f, 44f, 80f, -52f, -2f, 56f, 80f, 66f, 32f };

		// These sizes must agree with Initialise and UpdateStalks: four clouds, and 24 stalks
		// whose count also sets the wrap height (24 * 512 = 12288) used for stalks and leaves.
		m_Clouds				= new UIQuadObject[4];
		m_Stalks				= new UIQuadObject[24];
		// Scratch position only; UpdateStalks overwrites both coordinates before each use.
		m_StartPosition			= new Vector3( 768, 1792 );

		// Twelve stalk images, reused cyclically across the 24 stalk quads.
		m_StalkTextures			= new Texture2D[12];

		// FixedUpdate waits this many focused steps before acting on a beaten-level message;
		// ResetPauseVariables sets it back to 5.
		m_PauseFrameCheck		= 5;

		// Cleared by the first fixed step that sees internet access, so DownloadNextPicturePacks
		// is started once per map.
		m_FirstPackCheck		= true;

		m_EnableScrollToPack	= true;

		// Update loads the tutorial level when count reaches this value, which with 1 is the
		// second qualifying frame.
		maxCount = 1;
	}
	#endregion
	#region variables
	// loading map elements
	private Vector3 					m_StartPosition;
	public Texture2D[]					m_StalkTextures;
	private UIQuadObject[]				m_Clouds;
	private UIQuadObject[]				m_Stalks;

	private UIQuadObject				m_SFX;
	private UIQuadObject				m_Music;
	private UIQuadObject				m_SFX_Disable;
	private UIQuadObject				m_Music_Disable;
	private UIQuadObject				m_FaceBookButton;
	private UIQuadObject				m_Cloud;
	private UIQuadObject				m_LargeHeart;
	private UIQuadObject				m_CountDownBanner;
	private UIQuadObject				m_RefreshButton;
	private UIQuadObject				m_RefreshArrow;
	private UIQuadObject				m_SmallPercentageStars;

	private CLargeBitmapFont			m_LifeCounter;
	private CLargeBitmapFont			m_NextLifeTimer;
	private CLargeBitmapFont			m_PercentageComplete;

	/// <summary>
	/// Negated swiper y offset; the single scroll value from which stalks, leaves and buttons are
	/// all positioned.
	/// </summary>
	private float						m_ScrollOffset;
	private float						m_LifeTimerUpdateTimer;
	private bool						m_AllowedAdvertising;

	private bool 						m_Dragging;

    /// <summary>
    /// Set by ShowAdvert and cleared by Hide, so at most one interstitial is requested per map
    /// visit.
    /// </summary>
    public bool                         m_AreWeShowingAdvert;
	private CAudioManager.CSound		m_AmbientSnd;
	private CPlayerPrefs.CUserData		m_AudioData;

	private CButtonLoaderScroller		m_ButtonLoaderScroll;

	// picture selection variables
	private CPackData					m_SelectedPack;

	/// <summary>
	/// True from a press that lands on a pack or sequel picture until release or cancellation;
	/// m_PressedTimer counts how long it has been held.
	/// </summary>
	private bool						m_PressedButton;
	private float 						m_PressedTimer;

	// refresh variables
	private float						m_RefreshArrowAngle;

	private int 						m_PauseFrameCheck;

	private bool						m_FirstPackCheck;

	/// <summary>
	/// Window, in seconds, during which FixedUpdate may open the pack named by the beaten-level
	/// message; kept within 0..10.
	/// </summary>
	private float 						m_AllowedBeatenMessageTimer;

	/// <summary>
	/// Only Static and Arrived are assigned in this class: Update moves the default Static to
	/// Arrived once.
	/// </summary>
	public enum _ScrollToLevelState
	{
		Static,
		Scrolling,
		Arrived
	}
	private _ScrollToLevelState			m_ScrollingState;

	/// <summary>
	/// When false, ForceMapScrollUpdate skips UpdatePicturePackIcons.
	/// </summary>
	public bool							m_EnableScrollToPack;
	/// <summary>
	/// Set by Update after a tap: false for the main pack picture, true for the smaller sequel
	/// picture.
	/// </summary>
	public bool							m_SequelButtonClicked;

	/// <summary>
	/// Counted down by Update each frame; the side strip can only slide in once it is at or below
	/// zero.
	/// </summary>
	public float						m_DisableSideMapTimer;
	private CEdgeStalk					m_EdgeStalk;
    #endregion
	#region get/set
    public bool AllowedAdvertising
    {
        get { return m_AllowedAdvertising; }
        set { m_AllowedAdvertising = value; }
    }
	public CButtonLoaderScroller ButtonLoaderScroll
	{
		get{ return m_ButtonLoaderScroll; }
	}
	public CPackData SelectedPack
	{
		get{ return m_SelectedPack; }
	}
    #endregion
	#region init
	/// <summary>
	/// Creation order matters: the slot positions are added before BuildButtons reads them,
	/// LoadLeafGraphics runs before ModifyLeafGraphic needs the star leaf images, and
	/// m_ButtonLoaderScroll exists before any Update reads it. CParse's pack list must already be
	/// filled, since BuildButtons and the leaf star pass depend on it.
	/// </summary>
	public override void Initialise(){           
		Util.Log( this , "" );

		base.Update();
		
		// 4 clouds for animating
		Util.BuildUniqueQuad( ref m_Clouds[0], (Texture2D)Resources.Load("textures/mapscreen/clouds_1") , 0.0f , new Vector3( 0 , 256.0f, 0.0f )  , enums._ORIGIN.Center );
		Util.BuildUniqueQuad( ref m_Clouds[1], (Texture2D)Resources.Load("textures/mapscreen/clouds_2") , 0.0f , new Vector3( 0 , 768.0f, 0.0f )  , enums._ORIGIN.Center );
		Util.BuildUniqueQuad( ref m_Clouds[2], (Texture2D)Resources.Load("textures/mapscreen/clouds_3") , 0.0f , new Vector3( 0 , 1280.0f, 0.0f ) , enums._ORIGIN.Center );
		Util.BuildUniqueQuad( ref m_Clouds[3], (Texture2D)Resources.Load("textures/mapscreen/clouds_4") , 0.0f , new Vector3( 0 , 1792.0f, 0.0f ) , enums._ORIGIN.Center );

		// All four clouds get the same 2048x512 size, then an aspect fit anchored at the top
		// centre.
		for( int i = 0; i < 4; ++i )
		{
			m_Clouds[i].SetSize( new Vector2( 2048.0f, 512.0f ) );
			m_Clouds[i].AspectFitFudge( enums._ORIGIN.TopCenter, true, true, 1.01f );
		}

		// Top-bar widgets sit at y 84 and are anchored top-left so they stay fixed to the screen
		// corner.
		m_CountDownBanner 	= Util.BuildQuad("heart_timer_bar.png" , -20.0f, null, new Vector3( 326.0f, 84.0f ), enums._ORIGIN.Center );
		m_CountDownBanner.Anchor = enums._ORIGIN.TopLeft;

		m_LargeHeart 		= Util.BuildQuad("heart_timer_heart.png", -21.0f, null, new Vector3( 176.0f, 84.0f ), enums._ORIGIN.Center );
		m_LargeHeart.Anchor = enums._ORIGIN.TopLeft;

		m_Music 			= Util.BuildQuad("music_on.png" , -20.0f, null, new Vector3( 580.0f, 84.0f ), enums._ORIGIN.Center );
 		m_Music.Anchor 		= enums._ORIGIN.TopLeft;
		m_SFX 				= Util.BuildQuad("sfx_on.png" , -20.0f, null, new Vector3( 740.0f, 84.0f ), enums._ORIGIN.Center);
		m_SFX.Anchor 		= enums._ORIGIN.TopLeft;

		// The off icons sit over the on icons at the same x and start hidden; a visible off icon
		// is how Update and Show tell that a channel is muted.
		m_Music_Disable 	= Util.BuildQuad("music_off.png" , -21.0f, null, new Vector3( 580.0f, 84.0f ), enums._ORIGIN.Center );
		m_Music_Disable.Anchor = enums._ORIGIN.TopLeft;
		m_Music_Disable.Hide();
		m_SFX_Disable 		= Util.BuildQuad("sfx_off.png" , -21.0f, null, new Vector3( 740.0f, 84.0f ), enums._ORIGIN.Center);
		m_SFX_Disable.Anchor = enums._ORIGIN.TopLeft;
		m_SFX_Disable.Hide();

		// Refresh button, arrow and top cloud start hidden and appear on Show.
		m_RefreshButton 	= Util.BuildQuad("screens/refresh.png" , -21.0f, null, new Vector3( 900.0f, 84.0f ), enums._ORIGIN.Center);
		m_RefreshButton.Anchor	= enums._ORIGIN.TopLeft;
		m_RefreshButton.Hide();
		m_RefreshArrow 		= Util.BuildQuad("screens/refresh_arrow.png" , -22.0f, null, new Vector3( 900.0f, 74.0f ), enums._ORIGIN.Center);
		m_RefreshArrow.Anchor = enums._ORIGIN.TopLeft;
		m_RefreshArrow.Hide();

		m_Cloud 			= Util.BuildQuad("topcloud.png" , -8.0f, null, new Vector3( 768.0f, 116.0f ), enums._ORIGIN.Center);
		m_Cloud.SetSize( new Vector2( 1544.0f, 236.0f ) );
		m_Cloud.Anchor		= enums._ORIGIN.TopLeft;
		m_Cloud.Hide();

		m_FaceBookButton 	= Util.BuildQuad("facebook_icon.png" , -25.0f, null , new Vector3( 1235.0f, 84.0f ), enums._ORIGIN.Center);
		m_FaceBookButton.Anchor	= enums._ORIGIN.TopLeft;

		// Stalk Building
		Vector3 NewStalkPosition 	= Vector3.zero;

		// Texture names are 1-based: index 0 loads stalk_1.
		for( int i = 0; i < 12; ++i )
		{
			m_StalkTextures[i] = Resources.Load<Texture2D>( "textures/mapscreen/stalk_" + (i+1) );
		}

		// numbah cycles 1..12, so stalk i uses stalk_((i % 12) + 1); stalk 13, for example, uses
		// stalk_2.
		int numbah = 1; 
		for( int i = 0; i < m_Stalks.Length; ++i )
		{
			// Each quad is built at the current height, then the height is raised by 256 and
			// stored, so m_StalkPosition[i].y is 256 * (i + 1): 256 for the first stalk and 6144
			// for the last.
			Util.BuildUniqueQuad( ref m_Stalks[i], m_StalkTextures[numbah-1] , -1 , NewStalkPosition , enums._ORIGIN.Center );
			m_Stalks[i].SetSize( new Vector2( 1024, 512.0f ) );
			m_Stalks[i].AspectFit( enums._ORIGIN.BottomCenter, false, false );
			NewStalkPosition.y += 256.0f;

			m_StalkPosition.Add( NewStalkPosition );
			numbah++;
			if( numbah > 12 )
			{
				numbah = 1;
			}
		}

		// leaf build
		AddLeafPositions( 0 );
		// The second copy, raised by 6144 before AddLeaf halves it, continues the first column so
		// the map can wrap.
		AddLeafPositions( 6144 );

		// map stuff
		AddButtonPositions( 0 );
		// Same for button slots: 22 per call, 44 in all, each index matching the leaf at that
		// index.
		AddButtonPositions( 6144 );		

		// Needs m_ButtonPositionsArray filled by the two calls above.
		BuildButtons();

		// Three bitmap texts share one font: life count, next-life countdown and percentage
		// complete, all anchored top-left.
		m_LifeCounter = new CLargeBitmapFont();
		m_LifeCounter.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
		m_LifeCounter.Colour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		m_LifeCounter.SetDetails(CMetaData.Instance.Lives.ToString(), new Vector2(178, 76), 0.6f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -22.0f);
		m_LifeCounter.ModifyAnchor(enums._ORIGIN.TopLeft);

		m_NextLifeTimer = new CLargeBitmapFont();
		m_NextLifeTimer.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
		m_NextLifeTimer.Colour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		m_NextLifeTimer.SetDetails("00:00", new Vector2(350, 76), 0.5f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -22.0f);
		m_NextLifeTimer.ModifyAnchor(enums._ORIGIN.TopLeft);

		m_SmallPercentageStars 	= Util.BuildQuad("screens/small_stars.png" , -22.0f, null, new Vector3( 1070.0f, 52.0f ), enums._ORIGIN.Center);
		m_SmallPercentageStars.Anchor		= enums._ORIGIN.TopLeft;
		m_SmallPercentageStars.Hide();

		m_PercentageComplete = new CLargeBitmapFont();
		m_PercentageComplete.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
		m_PercentageComplete.Colour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		m_PercentageComplete.SetDetails("0%", new Vector2(1070, 114), 0.42f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -30.0f);
		m_PercentageComplete.ModifyAnchor(enums._ORIGIN.TopLeft);

		// Ambient loop registered as music; Show and the music toggle in Update start and stop it.
		m_AmbientSnd 			= CAudioManager.Instance.Add("audio/ingame/Ambience" , true , false, 1.0f ,  CAudioManager._AudioType.Music, CAudioManager._TimesLoaded.OnlyOnce);

		m_ButtonLoaderScroll 	= new CButtonLoaderScroller();
		m_ButtonLoaderScroll.Initialise();

		// Leaf images must exist before ModifyLeafGraphic swaps them; each built button then sets
		// its leaf to match its star count.
		LoadLeafGraphics();
		for( int i = 0; i < m_ButtonPositions.Count; ++i )
		{
			ModifyLeafGraphic( i, m_ButtonPositions[i].StarsToShow );
		}

		// Starting in the dragging state lets the first UpdateStalks call place the stalks.
		m_Dragging 				= true;

		m_EdgeStalk 			= (CEdgeStalk)Util.InitialiseClass( new CEdgeStalk() );

		Debug.LogError("Init Map");
	}
	#endregion
    #region level_loading
    /// <summary>
    /// Gates only every LevelsCompletedCheckEvery-th level from WhenToStartCheckingCompletedLevels
    /// on; LevelsCompletedCheckEvery must be non-zero or the modulo throws. For a gated level it
    /// walks the complete pack list in order, stopping at the requested pack or after
    /// MaxLevelReached - 1 entries, and refuses, showing the CompletePreviousLevels panel, as soon
    /// as one earlier pack lacks gold. Example with checks every 5 from 10: level 12 gives 12 % 5 =
    /// 2 and passes at once; level 15 gives 0 and is checked.
    /// </summary>
    bool AllowToPlayLevel( CPackData _level )
    {
        // are we allowed to play this level without completing he last x levels (each x amount of levels [ CParse ] )

        Util.Log( this, "Calculated Level: " + _level.CalculatedLevel );

        // only in packs over certain levels
        int division = _level.CalculatedLevel % CMetaData.Instance.LevelsCompletedCheckEvery;

        if( _level.CalculatedLevel < CMetaData.Instance.WhenToStartCheckingCompletedLevels || division != 0 )
        {
            Util.Log( this, "Below Threshold or not " + CMetaData.Instance.LevelsCompletedCheckEvery.ToString() + "the level");
            return true;
        }

        int packid = -1;
        for( int i = 0; i < CMetaData.Instance.MaxLevelReached-1; ++i )
        {
            if( _level.m_PackID != CParse.Instance.m_CompletePackList[i].m_PackID )
            {
                packid = CParse.Instance.m_CompletePackList[i].m_PackID;
                if( !CParse.Instance.UserData.DoWeHaveGoldPack( packid ) )
                {
                    Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.CompletePreviousLevels );
                    return false;
                }
            }else
                break;
        }

        return true;
    }
    /// <summary>
    /// Goes straight into play for a button; Update uses it for the tutorial. Unlike
    /// CheckAndLoadPack it does no lives or star checks and skips the pre-game panel. The play gate
    /// looks the pack up by its label text, while the pack actually loaded is found by the button's
    /// pack id, or by that id plus 1000 for the sequel button, whose gate is bypassed.
    /// </summary>
    void LoadIntoLevel( int butonID, bool normalButton )
    {
        if( AllowToPlayLevel( CParse.Instance.FindPack(m_ButtonPositions[butonID].m_LabelText.m_TextString) ) || !normalButton )
        {
            int packIDOffset = -1;
            m_SelectedPack = CParse.Instance.FindPack( m_ButtonPositions[butonID].m_PackID );
            if( !normalButton )
            {
                packIDOffset = m_ButtonPositions[butonID].m_PackID + 1000;
                m_SelectedPack = CParse.Instance.FindPack( packIDOffset );
            }

            if( m_SelectedPack != null )
            {
                Util.Log( this, "Pack Name: " + m_SelectedPack.m_PackTitle + " [ " + m_SelectedPack.m_PackID + " ]" );
                CMetaData.Instance.PreviousOpenedLevel = m_SelectedPack.CalculatedLevel;

                // m_PackIDOffset records which of the pair was chosen: 0 for the main pack, 1000
                // for the sequel.
                if( normalButton ){
                    m_SelectedPack.m_PackIDOffset = 0;
                }else{
                    m_SelectedPack.m_PackIDOffset = 1000;
                }

                // double check that the pack has some actual pictures packed away in the app
                if( !CParse.Instance.AnyPicturesForPack( m_SelectedPack.GetPackID() ) )
                {
                    Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.MissingPackData );
                    return;
                }

                if( !m_SelectedPack.Error )
                {
                    // Hiding the map also stops its ambient sound. The steps after it load picture
                    // data and the average time for the current pack, clear the grid, mix the
                    // pictures and load 25 of them, and only then reset level data and clear the
                    // panel state.
                    Game.Instance.Main.StartMusic();                    
                    Hide();
                    
                    CParse.Instance.LoadPictureData();
                    Game.Instance.Main.IgnoreDataLoading = true;
                    CMetaData.Instance.EnableBoosterSelectionClearDown = true;
                    CParse.Instance.CalculateAveragePackTime( CParse.Instance.PackData.GetPackID() );
                    Game.Instance.Main.Grid.DeleteGridImages();
                    CParse.Instance.Mix();
                    Game.Instance.Main.Grid.LoadPicturesForGrid(25);
                    Game.Instance.Main.ResetLevelData();
                    Game.Instance.Main.SetState( CGame_Panels._PanelType.None );
                }
            }
        }
    }
    /// <summary>
    /// Handles a tap on a map button. After the same play gate and pack lookup as LoadIntoLevel, it
    /// shows MissingPackData when the pack is null, has no bundled pictures or is flagged in error,
    /// BuyLifes when no lives are left, and MoreStarsNeeded when the unlock rule fails; otherwise
    /// it resets pack data and moves to the PreGame panel. Example: the sequel of pack 7 resolves
    /// to pack 1007 and needs a silver star on pack 7.
    /// </summary>
    void CheckAndLoadPack( int _buttonID, bool _normalbutton )
    {
        if( AllowToPlayLevel( CParse.Instance.FindPack(m_ButtonPositions[_buttonID].m_LabelText.m_TextString) ) || !_normalbutton )
        {
            int packIDOffset = -1;
			m_SelectedPack = CParse.Instance.FindPack( m_ButtonPositions[_buttonID].m_PackID );
            if( !_normalbutton )
            {
                packIDOffset = m_ButtonPositions[_buttonID].m_PackID + 1000;
                m_SelectedPack = CParse.Instance.FindPack( packIDOffset );
            }

            if( m_SelectedPack != null )
            {
                Util.Log( this, "Pack Name: " + m_SelectedPack.m_PackTitle + " [ " + m_SelectedPack.m_PackID + " ]" );
                CMetaData.Instance.PreviousOpenedLevel = m_SelectedPack.CalculatedLevel;

                // set this before doing any time calculations
                if( _normalbutton )
                {
                    m_SelectedPack.m_PackIDOffset = 0;
                }else{
                    m_SelectedPack.m_PackIDOffset = 1000;
                }

                // double check that the pack has some actual pictures packed away in the app
                if( !CParse.Instance.AnyPicturesForPack( m_SelectedPack.GetPackID() ) )
                {
                    Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.MissingPackData );
                    return;
                }

                Util.Log( this, "PackID: " + m_SelectedPack.GetPackID() );

                if( !m_SelectedPack.Error )
                {
                    // button press
                    CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
                    
                    if( CMetaData.Instance.Lives > 0 )
                    {
						// Button 0 is always unlocked; any later button needs a silver star on the
						// previous pack for a main pack, or on its own base pack (id minus 1000)
						// for a sequel.
						if( _buttonID > 0 )
						{
							// GetPreviousPack must return a pack here, as its id is read
							// unguarded.
							CPackData prevPackData = CParse.Instance.GetPreviousPack( m_SelectedPack.m_PackID );
                            if( m_SelectedPack.m_PackID < 1000 )
                            {
    							if( CParse.Instance.DoesUserHaveSilverStar( prevPackData.m_PackID ) )
    							{
    								CParse.Instance.ResetPackData();
    								Game.Instance.Main.SetState( CGame_Panels._PanelType.PreGame );
    							}else{
    								Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.MoreStarsNeeded );
    							}
                            }else{
                                if( CParse.Instance.DoesUserHaveSilverStar( m_SelectedPack.m_PackID-1000 ) )
                                {
                                     CParse.Instance.ResetPackData();
                                    Game.Instance.Main.SetState( CGame_Panels._PanelType.PreGame );
                                }else{
                                    Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.MoreStarsNeeded );
                                }
                            }
						}else{
							CParse.Instance.ResetPackData();
							Game.Instance.Main.SetState( CGame_Panels._PanelType.PreGame );
						}
                    }else{
                        Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.BuyLifes );
                    }
                }else{
                    Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.MissingPackData );
                }
            }else{
                // packIDOffset is still -1 here for a main button, so the log only carries an id
                // for sequels.
                Util.Log( this, "Missing Pack: " + packIDOffset );
                    // warning well this would be missing data panel
                Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.MissingPackData );
            }
        }
    }
    #endregion
    #region update functions
    /// <summary>
    /// count and maxCount delay the tutorial auto-load; tutorialReady makes it happen once.
    /// </summary>
    int count;
    int maxCount;
    bool tutorialReady;
	/// <summary>
	/// Runs per frame in this order: tutorial auto-load, Facebook and refresh taps while no panel
	/// is shown, release handling for a pending pack press, new-press detection for pack pictures
	/// and sound toggles, then the swiper bounds. A pack is chosen on release rather than on press,
	/// so a press recorded late in one frame is acted on in a later frame.
	/// </summary>
	public override void Update()
	{
		base.Update();

        if( Game.Instance.Main.Tutorial != null && !tutorialReady && Game.Instance.Main.Tutorial.isAllowed )
        {
            // count starts at 0, so the first qualifying frame raises it to 1 and the second loads
            // button 0.
            if( count == maxCount )
            {
                LoadIntoLevel( 0, true );
                tutorialReady = true;
            }else{
                count++;
            }
        }

		if( !Game.Instance.GamePanels.isPanelVisible )
		{
			if( NetworkTest.Instance != null && NetworkTest.Instance.DoWeHaveInternetAccess )
			{
				if( Util.CheckPrevClickState( ref m_FaceBookButton , CGame_Controller._STATE.Pressing ) )
				{
					CFacebookMain.Instance.FaceBook.Login();
				}
			}

			// Refresh only proceeds while no pack download has started and refresh is allowed; the
			// allow flag is cleared before the network check, so one press uses it up whether or
			// not the Update panel opens.
			if( Util.CheckPrevClickState( ref m_RefreshButton , CGame_Controller._STATE.Pressing ) )
			{
				// refresh all packs (to download new maps that are now available OR download our packs that we didn't
				// payed much attention to)
				if( !CParse.Instance.StartedActualPicturePacksDownload && CParse.Instance.m_AllowPicturePackRefresh )
				{
					// to make sure we don't press too many times
					CParse.Instance.m_AllowPicturePackRefresh = false;

					if( NetworkTest.Instance != null && NetworkTest.Instance.DoWeHaveInternetAccess )
					{
						if( Game.Instance.Main.PanelType == CGame_Panels._PanelType.Map )
						{
							Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.Update );
						}
					}
				}
			}

			// m_ScrollingState starts as Static, its default, so this one-time sync runs on the
			// first frame with no panel shown and the state then stays Arrived: it sets the scroll
			// position and places the stalks from the swiper's current offset.
			if( m_ScrollingState == _ScrollToLevelState.Static )
			{
				m_ScrollingState = _ScrollToLevelState.Arrived;
                m_ButtonLoaderScroll.SetScrollPosition();
				m_Dragging 		 = true;
				m_ScrollOffset 	 = -CSwiper.Instance.OffsetPosition.y;
				UpdateStalks();
			}
		}

		if( m_PressedButton )
		{
			m_PressedTimer += Time.deltaTime;
		}

		// A pending press is cancelled when the swiper's drag state is Off, once the finger has
		// moved more than 1.5, or while the pack refresh countdown is under 5 seconds.
		if( CSwiper.Instance.DragState == CSwiper._DragState.Off || CSwiper.Instance.TotalMoved > 1.5f || CParse.Instance.m_CheckPicturePacksEverySeconds < 5.0f )
		{
			m_PressedButton = false;
		}

		// A null Touch means the finger has lifted; the press is then resolved once and cleared
		// below.
		if( m_PressedButton && CGame_Controller.Instance.Touch == null && Game.Instance.Main.PanelType == CGame_Panels._PanelType.Map )
		{			
			if( !Game.Instance.GamePanels.isPanelVisible )
			{
				Util.Log( this, CGame_Controller.Instance.ConvertedPos.y.ToString() );
				// Only releases below y 850 that were held at most 0.5 s count as taps.
				if( CGame_Controller.Instance.ConvertedPos.y < 850 && m_PressedTimer <= 0.5f )
				{
					// Hit areas are the renderer bounds widened by BoundsModifity. Every button
					// whose area contains the point is loaded, but only when its index lies inside
					// the pack list; the main picture clears m_SequelButtonClicked and the smaller
					// sequel picture sets it.
					for( int i = 0; i < m_ButtonPositions.Count; ++i )
					{
						Bounds packbounds 		= m_ButtonPositions[i].m_Picture.QuadBatch.ObjectPtr.GetComponent<Renderer>().bounds;
						Bounds FBbounds 		= m_ButtonPositions[i].m_SmallButtonPicture.QuadBatch.ObjectPtr.GetComponent<Renderer>().bounds;

						packbounds				= BoundsModifity( packbounds );
						FBbounds 				= BoundsModifity( FBbounds ); 

						if( m_ButtonPositions[i].m_Picture.IsClickWithinBounds( CGame_Controller.Instance.ConvertedPos, packbounds ) )
						{
							if( i < CParse.Instance.m_CompletePackList.Count )
							{
								CheckAndLoadPack( i, true );
								m_SequelButtonClicked = false;
							}
						}
						if( m_ButtonPositions[i].m_SmallButtonPicture.IsClickWithinBounds( CGame_Controller.Instance.ConvertedPos, FBbounds ) )
						{
							if( i < CParse.Instance.m_CompletePackList.Count )
							{
								CheckAndLoadPack( i, false );
								m_SequelButtonClicked = true;
							}
						}
					}
				}
			}

			m_PressedButton = false;
		}

		if( Util.AllowedTouchCheck() )
		{
			// a new touch started
			if( CGame_Controller.Instance.Touch.m_PrevState == CGame_Controller._STATE.Pressing )
			{
				// A new press on either picture of any button only arms m_PressedButton and
				// restarts its timer; loading waits for release.
				if( !Game.Instance.GamePanels.isPanelVisible )
				{
					for( int i = 0; i < m_ButtonPositions.Count; ++i )
					{
						Bounds packbounds 		= m_ButtonPositions[i].m_Picture.QuadBatch.ObjectPtr.GetComponent<Renderer>().bounds;
						Bounds FBbounds 		= m_ButtonPositions[i].m_SmallButtonPicture.QuadBatch.ObjectPtr.GetComponent<Renderer>().bounds;

						packbounds				= BoundsModifity( packbounds );
						FBbounds 				= BoundsModifity( FBbounds );

						if( m_ButtonPositions[i].m_Picture.IsClickWithinBounds( CGame_Controller.Instance.ConvertedPos, packbounds ) ||
							m_ButtonPositions[i].m_SmallButtonPicture.IsClickWithinBounds( CGame_Controller.Instance.ConvertedPos, FBbounds ) )
						{
							if( !m_PressedButton )
							{
								m_PressedTimer = 0;
								m_PressedButton = true;
							}
						}
					}

					// A tap flips the sfx state, stores "1" or "0" under the sfx preference, saves
					// it and applies the volume; Show reads the same preference back.
					if( m_SFX.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) )
					{
						if( m_SFX_Disable.isVisible )
					 	{
					 		m_SFX_Disable.Hide();
							CAudioManager.Instance.SFXVolume= 1.0f;
                            Game.Instance.PlayerPrefsClass.SetValue("sfx", CPlayerPrefs._Type.eString, "1");
                            Game.Instance.PlayerPrefsClass.Save();
							CAudioManager.Instance.ModifyVolumes(CAudioManager._AudioType.SFX, 1.0f);
					 	}else
					 	{
					 		m_SFX_Disable.Show();
							CAudioManager.Instance.SFXVolume 	= 0.0f;
                            Game.Instance.PlayerPrefsClass.SetValue("sfx", CPlayerPrefs._Type.eString, "0");
                            Game.Instance.PlayerPrefsClass.Save();
							CAudioManager.Instance.ModifyVolumes(CAudioManager._AudioType.SFX, 0.0f);
					 	}
					}
					// Same toggle for music under the music preference; switching on also restarts
					// the ambient loop when it is not playing.
					if( m_Music.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) )
					{
						if( m_Music_Disable.isVisible )
					 	{
					 		m_Music_Disable.Hide();
							CAudioManager.Instance.MusicVolume 	= 1.0f;
                            Game.Instance.PlayerPrefsClass.SetValue("music", CPlayerPrefs._Type.eString, "1");
                            Game.Instance.PlayerPrefsClass.Save();
							if( !m_AmbientSnd.Playing )
                            {
                                m_AmbientSnd.Play();
                            }
							CAudioManager.Instance.ModifyVolumes(CAudioManager._AudioType.Music, 1.0f);
					 	}else
					 	{
					 		m_Music_Disable.Show();
							CAudioManager.Instance.MusicVolume 	= 0.0f;
                            Game.Instance.PlayerPrefsClass.SetValue("music", CPlayerPrefs._Type.eString, "0");
                            Game.Instance.PlayerPrefsClass.Save();
							CAudioManager.Instance.ModifyVolumes(CAudioManager._AudioType.Music, 0.0f);
					 	}
					}
				}
			}
		}

		if( CSwiper.Instance != null )
		{
			if( !Game.Instance.GamePanels.isPanelVisible )
			{
				m_Dragging 		= CSwiper.Instance.isDragging();
				// Applies the end position computed at the bottom of this block on an earlier
				// frame; the initial 0 leaves the swiper limit alone.
				if( m_EndOfPackPosition != 0 )
				{
					Vector3 temps = Vector3.zero;
					temps.x = CSwiper.Instance.m_MaxPosition.x;
					temps.y = Mathf.Abs( m_EndOfPackPosition ); 
					CSwiper.Instance.m_MaxPosition = temps;
				}

				// The scroll limit targets the furthest reached level, never below 4, then capped
				// at checkOverMax.
				int maxReachedLevel = CMetaData.Instance.MaxLevelReached;
				if( maxReachedLevel < 4 )
				{
					maxReachedLevel = 4;
				}

				// Counts base packs (ids 1..999) in list order, adding one only when an id exceeds
				// the running count. For ids 1, 2, 3, 1001 the count goes 1, 2, 3 and ends at 3.
				int checkOverMax = 0;
				for( int i = 0; i < CParse.Instance.m_CompletePackList.Count; ++i )
				{
					if( CParse.Instance.m_CompletePackList[i].m_PackID > checkOverMax 
						&& CParse.Instance.m_CompletePackList[i].m_PackID > 0 && CParse.Instance.m_CompletePackList[i].m_PackID < 1000 )
					{
						checkOverMax++;
					}
				}

				// m_ScrollToMax lets the map scroll to the last base pack whatever the player's
				// progress.
				if( CMetaData.Instance.m_ScrollToMax )
				{
					maxReachedLevel = checkOverMax;
				}

				if( maxReachedLevel > checkOverMax )
				{
					maxReachedLevel = checkOverMax;
				}

				// The level count is used as an index, so the loader's position list needs at
				// least maxReachedLevel + 1 entries.
				m_EndOfPackPosition = m_ButtonLoaderScroll.m_AllButtonPositions[maxReachedLevel].y;
				m_ScrollOffset = -CSwiper.Instance.OffsetPosition.y;
			}

			m_DisableSideMapTimer -= Time.deltaTime;
		}	
	}
    /// <summary>
    /// Repositions buttons only while the map panel is current; Show also refreshes stars and sound
    /// icons.
    /// </summary>
    public void ForceMapUpdate()
    {
        if( Game.Instance.Main.PanelType == CGame_Panels._PanelType.Map )
        {
            Show();
            UpdateButtonPositions();
        }
    }
    /// <summary>
    /// Opens the pack named by the beaten-level message: its index in the complete pack list
    /// becomes PreviousOpenedLevel, the map held by Game.Instance.Main is scroll-updated, and
    /// CheckAndLoadPack runs for every button showing that pack id. The message id is then reset to
    /// -1 so FixedUpdate does not repeat it; a pack that is not in the list changes nothing and
    /// leaves the id set.
    /// </summary>
    void ForceOpenPack()
    {
        int count = -1;
        for( int i = 0; i < CParse.Instance.m_CompletePackList.Count; ++i )
        {
            if( CParse.Instance.m_CompletePackList[i].m_PackID == Game.Instance.m_BeatenMessage.m_PackID )
            {
                count = i;
                break;
            }
        }

        if( count > -1 )
        {
            CMetaData.Instance.PreviousOpenedLevel = count;
            Game.Instance.Main.m_Map.ForceMapScrollUpdate();

            for( int i = 0; i < m_ButtonPositions.Count; ++i )
            {
                if( m_ButtonPositions[i].m_PackID == Game.Instance.m_BeatenMessage.m_PackID )
                {
                    CheckAndLoadPack(i,true);
                }
            }

            Game.Instance.m_BeatenMessage.m_PackID = -1;
        }
    }
    /// <summary>
    /// Gives FixedUpdate a fresh 5-step delay and a 0.5 s window for the beaten-level message.
    /// </summary>
    public void ResetPauseVariables()
    {
        m_AllowedBeatenMessageTimer = 0.5f;
        m_PauseFrameCheck           = 5;
    }
    /// <summary>
    /// Per fixed step: handle the beaten-level message after the pause delay, start the first pack
    /// download, drive the refresh spinner and Update panel, sync the Facebook button, and while on
    /// the map reposition everything and refresh the life timer; the side strip is updated on every
    /// step.
    /// </summary>
    public override void FixedUpdate()
    {
        if( Game.Instance.HasFocus )
        {
            // While focused, five steps pass before the message is considered; the window then
            // shrinks by deltaTime each step, so 0.5 s lasts 25 steps at a 0.02 s fixed step.
            if( m_PauseFrameCheck > 0 )
                m_PauseFrameCheck--;
            else
            {
                // hack for ios to prevent force close on pause
                if( Game.Instance != null )
                {
                    if( Game.Instance.m_BeatenMessage.m_PackID > -1 && m_AllowedBeatenMessageTimer > 0 )
                    {
                        ForceOpenPack();
                    }
                }

                m_AllowedBeatenMessageTimer -= Time.deltaTime;
                m_AllowedBeatenMessageTimer = Mathf.Clamp( m_AllowedBeatenMessageTimer, 0, 10 );
            }
        }

		if( m_FirstPackCheck )
		{
			if( NetworkTest.Instance != null && NetworkTest.Instance.DoWeHaveInternetAccess )
			{
				CParse.Instance.DownloadNextPicturePacks();
				m_FirstPackCheck = false;
			}
		}

		// refresh checker for update packs
		if( CParse.Instance.m_CheckPicturePacksEverySeconds < 5.0f )
		{
			// While the refresh countdown is under 5 seconds the arrow turns 100 units per second
			// and the Update panel is requested on every step.
			if( Game.Instance.Main.PanelType == CGame_Panels._PanelType.Map )
			{
				m_RefreshArrowAngle += Time.deltaTime * 100.0f;
				m_RefreshArrow.m_RotationAngle = m_RefreshArrowAngle;
				m_RefreshArrow.Dirty = true;				
				Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.Update );
			}
		}else{	
			// Outside that period the arrow is reset; once the Update panel's animation has
			// finished it is closed, the map state restored and a scroll update forced.
			m_RefreshArrowAngle = 0;
			m_RefreshArrow.m_RotationAngle = m_RefreshArrowAngle;
			m_RefreshArrow.Dirty = true;

			if( Game.Instance.GamePanels.CurrentPanel == CGame_Panels._PanelType.Update )
			{
				if( Game.Instance.GamePanels.UpdatePanel.PanelGroup.State == CGroup._AnimState.Finished )
				{
					Game.Instance.GamePanels.HidePanel();
					Game.Instance.Main.SetState( CGame_Panels._PanelType.Map );
					// force a map update
					Game.Instance.Main.m_Map.ForceMapScrollUpdate();
				}
			}
		}

		// While logged in, friend level data is requested on every fixed step.
		if( !FB.IsLoggedIn )
		{
			m_FaceBookButton.Show();
		}else{
			m_FaceBookButton.Hide();
			CParse.Instance.LoadFriendLevelData();
		}
	
		// UpdateStalks also repositions buttons and leaves.
		if( Game.Instance.Main.PanelType == CGame_Panels._PanelType.Map )
		{
			UpdateStalks();

			UpdateLifeTimer();
		}

		UpdateSideMap();

		base.FixedUpdate();
	}
    #endregion
	#region UpdateSideMap
	public void UpdateSideMap()
	{
		// The strip slides in while the map itself is dragged far enough, and out otherwise.
		if( m_Dragging && Game.Instance.Main.PanelType == CGame_Panels._PanelType.Map && !Game.Instance.GamePanels.isPanelVisible
			&& CSwiper.Instance.TotalMoved > CMetaData.Instance.m_DistanceBeforeSideMap && m_DisableSideMapTimer <= 0.0f )
			m_EdgeStalk.m_State = CEdgeStalk._State.SlideIn;
		else
			m_EdgeStalk.m_State = CEdgeStalk._State.SlideOut;

		// The edge strip advances one fixed step on every call, whichever state was set above.
		Util.FixedUpdateClass( m_EdgeStalk );
	}
	#endregion
	#region destroy
	/// <summary>
	/// Releases leaves, buttons, the edge strip and the quads listed below; the leaf and button
	/// lists are emptied, so later Hide or Show calls skip them.
	/// </summary>
	public override void Destroy()
	{
		base.Update();

		DestroyLeafs();
		DestroyButtons();
		Util.DestroyClass( m_EdgeStalk );

		for( int i = 0; i < 4; ++i )
		{
			fenrolio.UIQuadBatcher.Instance.Destroy( m_Clouds[i].QuadBatch , true );
		}

		for( int i = 0; i < m_Stalks.Length; ++i )
		{
			fenrolio.UIQuadBatcher.Instance.Destroy( m_Stalks[i].QuadBatch , true );
		}

		fenrolio.UIQuadBatcher.Instance.Destroy( m_SFX.QuadBatch, true );
		fenrolio.UIQuadBatcher.Instance.Destroy( m_Music.QuadBatch, true );
		fenrolio.UIQuadBatcher.Instance.Destroy( m_SFX_Disable.QuadBatch, true );
		fenrolio.UIQuadBatcher.Instance.Destroy( m_Music_Disable.QuadBatch, true );
		fenrolio.UIQuadBatcher.Instance.Destroy( m_FaceBookButton.QuadBatch, true );

		fenrolio.UIQuadBatcher.Instance.Destroy( m_RefreshButton.QuadBatch, true );
		fenrolio.UIQuadBatcher.Instance.Destroy( m_RefreshArrow.QuadBatch, true );
	}
	#endregion
	#region hide\show
	/// <summary>
	/// Stops the ambient sound and hides every map element; clearing m_AreWeShowingAdvert lets
	/// ShowAdvert request an interstitial again.
	/// </summary>
	public void Hide()
	{
		Debug.LogError("Hide Map");
		m_AmbientSnd.Stop();
        for( int i = 0; i < 4; ++i )
		{
			m_Clouds[i].Hide();
		}
		Debug.LogWarning("Stalks: " + m_Stalks.Length );
		for( int i = 0; i < m_Stalks.Length; ++i )
		{
			m_Stalks[i].Hide();
		}

		Debug.LogWarning("Buttons: " + m_ButtonPositions.Count);
		for( int i = 0; i < m_ButtonPositions.Count; ++i )
		{
			m_ButtonPositions[i].Hide();
		}
		Debug.LogWarning("Leaves: " + m_LeafPositions.Count );
		for( int i = 0; i < m_LeafPositions.Count; ++i )
		{
			m_LeafPositions[i].Hide();
		}

		m_SFX.Hide();
		m_SFX_Disable.Hide();
		m_Music.Hide();
		m_Music_Disable.Hide();
		m_FaceBookButton.Hide();
		m_Cloud.Hide();
		m_RefreshButton.Hide();
		m_RefreshArrow.Hide();
		m_SmallPercentageStars.Hide();

		m_CountDownBanner.Hide();
		m_LargeHeart.Hide();

		m_LifeCounter.Hide();
		m_NextLifeTimer.Hide();
		m_PercentageComplete.Hide();

		m_AreWeShowingAdvert = false;
	}

	/// <summary>
	/// Only clears the dragging flag, so the next UpdateStalks leaves the stalks in place unless
	/// the swiper is in inertia.
	/// </summary>
	public void ResetVars()
	{		
		m_Dragging = false;
	}

	/// <summary>
	/// Makes the map visible and resyncs it with saved data: each button's star count is reread
	/// from CParse before it is shown, leaves take the matching star image, and the sound icons and
	/// ambient loop follow the stored sfx and music preferences.
	/// </summary>
	public void Show()
	{
		Debug.LogError("Show Map");
		GoogleAnalyticsV4.instance.LogScreen("Map");
		if( FB.IsLoggedIn )
			m_FaceBookButton.Hide();
		else
			m_FaceBookButton.Show();

		Game.Instance.Main.UpdateLives();
		m_CountDownBanner.Show();
		m_LargeHeart.Show();
		m_LifeCounter.Show();
		m_NextLifeTimer.Show();

		m_RefreshButton.Show();
		m_RefreshArrow.Show();

		m_SmallPercentageStars.Show();
		m_PercentageComplete.Show();

		for( int i = 0; i < 4; ++i )
		{
			m_Clouds[i].Show();
		}

		for( int i = 0; i < m_Stalks.Length; ++i )
		{
			m_Stalks[i].Show();
		}

		for( int i = 0; i < m_ButtonPositions.Count; ++i )
		{
			m_ButtonPositions[i].StarsToShow = CParse.Instance.HowManyStarsDoesUserHave( m_ButtonPositions[i].m_PackID );
			m_ButtonPositions[i].Show();
		}

		for( int i = 0; i < m_LeafPositions.Count; ++i )
		{
			// Leaves beyond the built buttons keep their current image.
			if( i < m_ButtonPositions.Count )
				ModifyLeafGraphic( i, m_ButtonPositions[i].StarsToShow );

			m_LeafPositions[i].Show();
		}

		m_Music.Show();
		m_SFX.Show();

		// Only the value "0" counts as off; any other stored value leaves the channel on.
		m_AudioData = Game.Instance.PlayerPrefsClass.GetValue( "sfx" );
		if( m_AudioData.Value == "0" )
		{
			m_SFX_Disable.Show();
		}else
		{
			m_SFX_Disable.Hide();
		}

		m_AudioData = Game.Instance.PlayerPrefsClass.GetValue( "music" );
		if( m_AudioData.Value == "0" )
		{
            m_Music_Disable.Show();

            if( m_AmbientSnd != null )
            {
                m_AmbientSnd.Stop();
            }

		}else
		{
			m_Music_Disable.Hide();

            if( m_AmbientSnd != null )
            {
                m_AmbientSnd.Play();
            }

		}

		CParse.Instance.WhatLevelHaveWeReached();
		m_Cloud.Show();

		// The percentage is recomputed on every show.
		CalculatePercentageComplete();
	}
	#endregion
	#region increment & decrement
	/// <summary>
	/// Moves the selection to the pack after the one whose localized title matches the current one;
	/// IndexOf with equal lengths makes this a case-insensitive equality test. If no title matches,
	/// the selection is left unchanged; m_SelectedPack must be set beforehand.
	/// </summary>
	public void IncrementSelectedLevel()
	{
		string check = string.Empty;
		string title = m_SelectedPack.GetCorrectTitleFromLanguage();
		for( int i = 0; i < CParse.Instance.m_CompletePackList.Count; ++i )
		{
			check = CParse.Instance.m_CompletePackList[i].GetCorrectTitleFromLanguage();
			if( title.IndexOf( check, StringComparison.OrdinalIgnoreCase ) != -1 && title.Length == check.Length )
			{
				// The last pack has no next one: a blank pack, with no pictures, sends Next back to the map.
				m_SelectedPack = i+1 < CParse.Instance.m_CompletePackList.Count ? CParse.Instance.m_CompletePackList[i+1] : new CPackData();
				return;
			}
		}
	}

	/// <summary>
	/// Mirror of IncrementSelectedLevel, stepping back one pack in the complete list.
	/// </summary>
	public void DecrementSelectedLevel()
	{
		string check = string.Empty;
		string title = m_SelectedPack.GetCorrectTitleFromLanguage();
		for( int i = 0; i < CParse.Instance.m_CompletePackList.Count; ++i )
		{
			check = CParse.Instance.m_CompletePackList[i].GetCorrectTitleFromLanguage();
			if( title.IndexOf( check, StringComparison.OrdinalIgnoreCase ) != -1 && title.Length == check.Length )
			{
				 // The first pack has no previous one: the selection stays on it.
				 m_SelectedPack = i > 0 ? CParse.Instance.m_CompletePackList[i-1] : m_SelectedPack;
				 return;
			}
		}
	}
	#endregion
	#region life counter
	/// <summary>
	/// Updates only the lives number; UpdateLifeTimer also refreshes it on its own schedule.
	/// </summary>
	public void UpdateLifeCounter()
	{
        m_LifeCounter.Text( CMetaData.Instance.Lives.ToString() , true );
		m_LifeCounter.ModifyAnchor(enums._ORIGIN.TopLeft);
	}
    /// <summary>
    /// Throttled to one run each time the 0.65 s countdown expires. Below the life cap it asks the
    /// notification manager for the earliest pending time of notification type 0 and shows it as
    /// mm:ss; at or above the cap it shows 00:00.
    /// </summary>
    public void UpdateLifeTimer()
	{
		m_LifeTimerUpdateTimer -= Time.deltaTime;
		if( m_LifeTimerUpdateTimer <= 0 )
		{
			m_LifeTimerUpdateTimer = 0.65f;
		}else{
			return;
		}

        double lifeTime = 0;
        int mins = 0;
        int secs = 0;

        m_LifeCounter.Text( CMetaData.Instance.Lives.ToString() , true );
        m_LifeCounter.ModifyAnchor(enums._ORIGIN.TopLeft);

		if( CMetaData.Instance.Lives < CMetaData.Instance.MaxLives )
		{
            CLocalNotificationManager.Instance.GetEarlistFinishedUserDataTimeForNotificationType(0, ref lifeTime);
            // Example: 125.4 s gives 2 minutes and 5 seconds, shown as 02:05; 4000 s gives 66
            // minutes, clamped to 60, and 40 seconds, shown as 60:40.
            mins = (int)(lifeTime / 60);
            secs = (int)(lifeTime % 60);

			mins = Mathf.Clamp( mins, 0, 60 );
            secs = Mathf.Clamp( secs, 0, 60 );
			// A zero or negative remaining time shows 00:00.
			if( (mins<=0) && (secs<=0) )
			{
				m_NextLifeTimer.Text("00:00", true);
				m_NextLifeTimer.ModifyAnchor(enums._ORIGIN.TopLeft);
			}else
			{
                m_NextLifeTimer.Text( mins.ToString("00")+":"+secs.ToString("00"), true);
                m_NextLifeTimer.ModifyAnchor(enums._ORIGIN.TopLeft);
			}
		}else
		{
			m_NextLifeTimer.Text("00:00", true);
			m_NextLifeTimer.ModifyAnchor(enums._ORIGIN.TopLeft);
		}
	}
	#endregion

	#region scrolling
	/// <summary>
	/// Syncs the scroll position from the loader, refreshes pack icons when scroll-to-pack is
	/// enabled, then forces a stalk, button and leaf pass from the swiper's current offset.
	/// </summary>
	public void ForceMapScrollUpdate()
	{
		m_ButtonLoaderScroll.SetScrollPosition();
		if( Game.Instance.Main.m_Map.m_EnableScrollToPack )
			Game.Instance.Main.m_Map.UpdatePicturePackIcons();
		m_Dragging 		= true;
		m_ScrollOffset 	= -CSwiper.Instance.OffsetPosition.y;

		UpdateStalks();
	}
	#endregion
	#region advertising
	/// <summary>
	/// Requests an interstitial only when the ad manager exists, the player has reached at least
	/// one level and none has been shown since the last Hide; the flag on the map held by
	/// Game.Instance.Main stops repeats.
	/// </summary>
	public void ShowAdvert()
	{
		if( AdManagerScript.Instance != null )
        {
            if( !Game.Instance.Main.m_Map.m_AreWeShowingAdvert && CMetaData.Instance.MaxLevelReached > 0 )
            {
                if( !Game.Instance.Main.m_Map.m_AreWeShowingAdvert )
                {
                    AdManagerScript.Instance.showInterstitial();
                    FlurryUIManager.Instance.LogEvent("Ad_Static_Shown_Event");
                    Game.Instance.Main.m_Map.m_AreWeShowingAdvert = true;
                }
            }
        }
	}
	#endregion
	#region calculate percentage
	/// <summary>
	/// Scores three medals per pack: each gold, silver and bronze count from the user data adds 100
	/// / (packs * 3) percent. Example: 10 packs give 30 medals of 3.33% each, and 5 gold, 8 silver
	/// and 10 bronze make 23 * 3.33 = 76.7%. The result is clamped to 0..100 and shown with one
	/// decimal; with an empty pack list the float division yields infinity instead of throwing.
	/// </summary>
	private void CalculatePercentageComplete()
	{
		// complete pack list
		int medals = CParse.Instance.m_CompletePackList.Count * 3;
		float fraction = 100.0f / medals;
		float result = 0f;

		int goldpacks 	= CParse.Instance.UserData.GoldPackCount();
		int silverpacks = CParse.Instance.UserData.SilverPackCount();
		int bronzepacks = CParse.Instance.UserData.BronzePackCount();

		result =  ( ( goldpacks + silverpacks + bronzepacks ) * fraction );
		result = Mathf.Clamp( result, 0, 100 );

		m_PercentageComplete.Text( result.ToString("0.0") + "%" , true );
		m_PercentageComplete.ModifyAnchor(enums._ORIGIN.TopLeft);
	}
	#endregion
	#region button touching
	/// <summary>
	/// Enlarges hit bounds about their centre, 1.4 times wider and 1.8 times taller; a 100 by 100
	/// box becomes 140 by 180.
	/// </summary>
	private Bounds BoundsModifity( Bounds bounds )
	{
		bounds = new Bounds(bounds.center,new Vector3( bounds.size.x * 1.4f, bounds.size.y * 1.8f, bounds.size.z ) );
		return bounds;
	}
	#endregion
	#region buttons
	/// <summary>
	/// Returns the live list, so callers see and change the map's own buttons.
	/// </summary>
	public List<CLevelButton> Buttons
	{
		get{ return m_ButtonPositions; }
	}

	/// <summary>
	/// When false, UpdatePicturePackIcons returns at once.
	/// </summary>
	public bool EnableButtonUpdates
	{
		get{ return m_EnableButtonUpdates; }
		set{ m_EnableButtonUpdates = value; }
	}

	/// <summary>
	/// Appends, so the new button's index equals the count before the call; BuildButtons relies on
	/// this to index it.
	/// </summary>
	void AddButton( CPackData _pack, int _id, int _packid, string _name, Vector3 _position )
	{
		CLevelButton newbutton = new CLevelButton();
		newbutton.Load( _pack, _id, _packid, _name, _position );

		m_ButtonPositions.Add( newbutton );
	}

	private Vector3				m_PictureOffset;
	private Vector3				m_CageOffset;
	private Vector3				m_LabelOffset;
	private Vector3				m_BackOffset;
	private Vector2 			m_PictureSize;
	private Vector3				m_BlankPosition;
	/// <summary>
	/// Slot positions in half scale, 44 after Initialise, shared by index with buttons and leaves.
	/// </summary>
	private List<Vector3>		m_ButtonPositionsArray;
	private List<CLevelButton>	m_ButtonPositions;
	/// <summary>
	/// Y of the furthest reachable button, recomputed in Update and applied as the swiper's limit.
	/// </summary>
	private float 				m_EndOfPackPosition;

	/// <summary>
	/// Button count captured by BuildButtons; UpdateButtonPositions loops over this many.
	/// </summary>
	private int 				m_ButtonPositionCount;	

	private CLevelButton		m_TempButton;

    /// <summary>
    /// Forces a label and star refresh in UpdateButtonPositions; cleared as soon as one refresh has
    /// run.
    /// </summary>
    public bool                 m_ForceLabelUpdate;

	private bool				m_EnableButtonUpdates;
    /// <summary>
    /// Adds the 22 slot positions of one column copy, raised by _offset; each coordinate is divided
    /// by 2, so (192, 188) at offset 6144 becomes (96, 3166).
    /// </summary>
    private void AddButtonPositions( float _offset)
	{
		// upper stalk
		m_ButtonPositionsArray.Add( new Vector3( 192 , 188 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -192 , 310 + _offset , 0 ) / 2f );

		// middle stalk
		m_ButtonPositionsArray.Add( new Vector3( 80 , 712 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -192 , 1100 + _offset , 0 ) / 2f );

		// forest
		m_ButtonPositionsArray.Add( new Vector3( 125, 1446 + _offset, 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -175, 1690 + _offset, 0 ) / 2f );

		// lower stalk
		m_ButtonPositionsArray.Add( new Vector3( 189 , 2242 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -180 , 2346 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( 165 , 2750 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -175 , 2776 + _offset , 0 ) / 2f );

		// beach
		m_ButtonPositionsArray.Add( new Vector3( -175, 3162 + _offset, 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( 150, 3200 + _offset, 0 ) / 2f );

		// sky
		m_ButtonPositionsArray.Add( new Vector3( 165 , 3614 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -180 , 3756 + _offset , 0 ) / 2f );


		m_ButtonPositionsArray.Add( new Vector3( 230 , 4296 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -172 , 4376 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( 210 , 4750 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -150 , 4846 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -190 , 5280 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( 165 , 5396 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( 193 , 5840 + _offset , 0 ) / 2f );
		m_ButtonPositionsArray.Add( new Vector3( -165 , 5950 + _offset , 0 ) / 2f );
	}

    /// <summary>
    /// Walks the complete pack list (cntr) and the slot list (buttonIDUpdater) together. A pack
    /// with Level above 0 and below 1000 and an id below 1000 takes the next slot; other packs are
    /// passed over without using one; once the pack list runs out the remaining slots are counted
    /// off empty, ending the loop at 44. Slots therefore fill in pack order with no gaps, and
    /// m_ButtonPositions[buttonIDUpdater] is always the button just added.
    /// </summary>
    public void BuildButtons()
	{
        int buttonIDUpdater = 0;
		int cntr = 0;
		do
		{
			if( cntr < CParse.Instance.m_CompletePackList.Count )
			{
				if( CParse.Instance.m_CompletePackList[cntr].Level > 0 && CParse.Instance.m_CompletePackList[cntr].Level < 1000 )
				{
                    if( buttonIDUpdater < m_ButtonPositionsArray.Count )
                    {
    					CParse.CStoreImage storeImg = CParse.Instance.FindStoreImageViaPackID( CParse.Instance.m_CompletePackList[cntr].m_PackID );
    					string buttonName = CParse.Instance.m_CompletePackList[cntr].GetCorrectTitleFromLanguage();
    					if( CParse.Instance.m_CompletePackList[cntr].m_PackID < 1000 )
    					{
    						// The button is added the same way whether or not a store image is
    						// found.
    						if( storeImg != null )
    						{
    							AddButton( CParse.Instance.m_CompletePackList[cntr], buttonIDUpdater, CParse.Instance.m_CompletePackList[cntr].m_PackID, buttonName, m_ButtonPositionsArray[buttonIDUpdater] );
    						}else{
    							AddButton( CParse.Instance.m_CompletePackList[cntr], buttonIDUpdater, CParse.Instance.m_CompletePackList[cntr].m_PackID, buttonName, m_ButtonPositionsArray[buttonIDUpdater] );
    						}

    						// OriginalFrameCounter groups buttons in fours: button 9 gets 9 / 4 =
    						// 2.
    						m_ButtonPositions[buttonIDUpdater].OriginalFrameCounter = buttonIDUpdater / 4;
    						m_ButtonPositions[buttonIDUpdater].UpdateFrameCounter 	= 0;

    						// LabelOffsetID is the slot index; UpdateButtonPositions adds the page
    						// offset to it to pick a pack.
    						m_ButtonPositions[buttonIDUpdater].LabelOffsetID = buttonIDUpdater;

    						m_ButtonPositions[buttonIDUpdater].Show();

    						if(  CParse.Instance.m_CompletePackList[cntr].m_PackID >= 1000 )
    						{
    							m_ButtonPositions[buttonIDUpdater].Hide();
    						}else{
    							m_ButtonPositions[buttonIDUpdater].Show();
    						}
    						buttonIDUpdater++;
    					}	
                    }				
				}
			}else{	
				buttonIDUpdater++;
			}
            cntr++;

		}while( buttonIDUpdater < m_ButtonPositionsArray.Count );

		m_ButtonPositionCount = m_ButtonPositions.Count;	
    }
	/// <summary>
	/// Rebinds each built button to the pack at its LabelOffsetID in the complete list and
	/// refreshes its thumbnail. Returns early when button updates are disabled or the map is not
	/// the current panel; pack errors are processed before the panel check. The loop ends once
	/// buttonIDUpdater reaches the slot count, by rebinding buttons or, after the pack or button
	/// list is exhausted, by counting through the rest.
	/// </summary>
	public void UpdatePicturePackIcons()
	{
		if( !m_EnableButtonUpdates )
		{
			return;
		}

		CParse.Instance.ProcessPackForErrors();

		int buttonIDUpdater 	= 0;
		int cntr 				= 0;

		if( Game.Instance.Main.PanelType != CGame_Panels._PanelType.Map )
			return;

		do
        {
			if( cntr < CParse.Instance.m_CompletePackList.Count && buttonIDUpdater < m_ButtonPositions.Count )
			{			
				// so if the current packs OFFSET icon is less than the passed packlist total then complete the processing of the title
				//  packid here will always be the base +1000 packid but in a flat format... e.g. the icon list is not gapped between the
				//  2 packs joined
				if( m_ButtonPositions[buttonIDUpdater].LabelOffsetID >= 0 && m_ButtonPositions[buttonIDUpdater].LabelOffsetID < CParse.Instance.m_CompletePackList.Count )
				{
					m_ButtonPositions[buttonIDUpdater].m_PackID = CParse.Instance.m_CompletePackList[m_ButtonPositions[buttonIDUpdater].LabelOffsetID].m_PackID;
					UpdatePackThumbnail( m_ButtonPositions[buttonIDUpdater] );
					m_ButtonPositions[buttonIDUpdater].Show();
                    buttonIDUpdater++;
				}
			}else{
                buttonIDUpdater++;
			}

            cntr++;

        }while( buttonIDUpdater < m_ButtonPositionsArray.Count );
	}

	/// <summary>
	/// All three outcomes end in UpdatePicturePackIcon, which reloads the icon by pack id; the
	/// lookups only decide whether LoadPictureFromPack runs first.
	/// </summary>
	private void UpdatePackThumbnail( CLevelButton _button )
	{
		// resync the pack with the image data stored away in the device if it exists somewhere

		CParse.CStoreImage imageStore = CParse.Instance.FindStoreImageViaPackID( _button.m_PackID );
		if( imageStore != null )
		{
			_button.UpdatePicturePackIcon();
		}else{
			CPictureData pictureData = CParse.Instance.LoadPictureFromPack( _button.m_PackID );
			if( pictureData != null )
			{
				_button.UpdatePicturePackIcon();
			}else{
				_button.UpdatePicturePackIcon();
			}
		}
	}

	/// <summary>
	/// Moves _offset forward to the first index at or after it whose pack Level is above 0 and
	/// below 1000, or to 0 when there is none. Example: starting at 3 with levels 0, 1000 and 5 at
	/// indices 3, 4 and 5 gives 5.
	/// </summary>
	private void GetNextPackIDOffset( ref int _offset )
	{
		// loop the complete pack until we find the next pack with id above zero and not flagged as an advert pack
		for( int i = _offset; i < CParse.Instance.m_CompletePackList.Count; ++i )
		{
			if( CParse.Instance.m_CompletePackList[i].Level > 0 && CParse.Instance.m_CompletePackList[i].Level < 1000 )
			{
				_offset = i;
				return;
			}
		}

		_offset = 0;
	}

	/// <summary>
	/// Places every part of each built button for the current scroll. Each slot's y gets
	/// offsetofstalks, the scroll offset wrapped at 6144, while pagej counts whole 6144 pages
	/// scrolled and moves each button 22 packs further per page. It needs at least one button, a
	/// non-empty pack list and a non-null tutorial, and each index must be valid in the slot and
	/// leaf lists.
	/// </summary>
	private void UpdateButtonPositions()
	{
		float wrapHeight 			= 6144f;
		// C# remainder keeps the dividend's sign: a scroll offset of -7000 gives -856, and pagej
		// below is |(int)(-7000 / 6144)| = 1.
		float offsetofstalks= (int)(m_ScrollOffset % wrapHeight); // modulo for second set
		CPackData packdata  = null;
		Vector2 	offsetpos	= Vector2.zero;

		int tempappliedheight = 0;

		bool hideit = false;
		m_TempButton = m_ButtonPositions[tempappliedheight];
		for(int i = 0 ; i < m_ButtonPositionCount; ++i)
		{
				m_TempButton = m_ButtonPositions[tempappliedheight];
				float pagej 	= Mathf.Abs( (int)(m_ScrollOffset/wrapHeight) );
				// Example: slot 3 on page 1 shows pack 3 + 22 = 25.
				int packj	= m_TempButton.LabelOffsetID + (int)( pagej ) * 22;

				hideit = false;
				// Past the end of the list the button takes the last pack and is hidden further
				// down.
				if( packj >= CParse.Instance.m_CompletePackList.Count )
				{
					packj = CParse.Instance.m_CompletePackList.Count - 1;
					hideit = true;
				}

				packdata  								= CParse.Instance.m_CompletePackList[ packj ];
				m_TempButton.m_PackID 		= packdata.m_PackID;
				m_TempButton.m_PackData 	= packdata;
				string labelName 			= packdata.GetCorrectTitleFromLanguage();

				if( !Game.Instance.Main.Tutorial.isAllowed )
				{
					m_TempButton.m_TutorialOffsetPosition = Vector2.zero;
				}

				offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_LabelOffset.x;
				offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_LabelOffset.y + offsetofstalks;	
				m_TempButton.m_LabelText.m_Batch.ObjectPtr.transform.localPosition = (Vector3)( offsetpos + m_TempButton.m_TutorialOffsetPosition );
				m_TempButton.m_LabelText.ModifyAnchor( enums._ORIGIN.BottomCenter );

				bool performupdates = false;

				// Stars, leaf image, label text and thumbnail are refreshed only when the title
				// changed or a refresh is forced.
				if( m_TempButton.m_LabelText.m_TextString != labelName || m_ForceLabelUpdate )
				{
					m_TempButton.StarsToShow = CParse.Instance.HowManyStarsDoesUserHave( packdata.m_PackID );
					ModifyLeafGraphic( tempappliedheight, m_TempButton.StarsToShow );

					// show the level name
					string labelChange = packdata.GetCorrectTitleFromLanguage();
					m_TempButton.m_LabelText.Text( labelChange, true );
					m_TempButton.m_LabelText.ForceUpdate(false);

					// reposition the packburst and lock

					UpdatePackThumbnail( m_TempButton );
					m_TempButton.CheckStarsDisplay( packdata, packdata.m_PackID, m_ButtonPositionsArray[tempappliedheight] );

					performupdates = true;
                    m_ForceLabelUpdate = false;
				}

                // add the FB pack label
                if( m_LeafPositions[tempappliedheight].Flipped )
                    offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_LabelOffset.x - 350;
                else
                    offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_LabelOffset.x + 350;
                // The sequel label sits 350 units to the side, mirrored for flipped leaves, and 60
                // higher than the main label.
                offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_LabelOffset.y + offsetofstalks + 60;   
                m_TempButton.m_LabelFBText.m_Batch.ObjectPtr.transform.localPosition = (Vector3)( offsetpos + m_TempButton.m_TutorialOffsetPosition );
                m_TempButton.m_LabelFBText.ModifyAnchor( enums._ORIGIN.BottomCenter );

                if( performupdates )
                {
                    CPackData fbpackdata = CParse.Instance.FindPack( packdata.m_PackID + 1000 );
                    if( fbpackdata != null )
                    {
                        string fblabel = fbpackdata.GetCorrectTitleFromLanguage();
                        m_TempButton.m_LabelFBText.Text( fblabel, true );
                        m_TempButton.m_LabelFBText.ForceUpdate(false);
                    }
                }

				// update the button graphic	
				offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_PictureOffset.x;
				offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_PictureOffset.y + offsetofstalks;
				// Checked before the move, so this test uses the picture's previous position; it
				// is checked again after all moves.
				CheckAndHideMapObject( m_TempButton.m_Picture, false );
				m_TempButton.m_Picture.QuadBatch.ObjectPtr.transform.localPosition = (Vector3)offsetpos;
				m_TempButton.m_Picture.AspectFit( enums._ORIGIN.BottomCenter, false, false );

				// During the tutorial the first pack's picture is sized by its global scale on top
				// of the base size; otherwise it gets the plain base size.
				if( Game.Instance.Main.Tutorial.isAllowed && CParse.Instance.IsFirstPack( packdata.m_PackID ) )
				{
					m_TempButton.m_Picture.SetSize( m_PictureSize * m_TempButton.m_Picture.GlobalScale );
				}else{
					m_TempButton.m_Picture.SetSize( m_PictureSize );
				}

				// update the button position
				offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_BackOffset.x;
				offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_BackOffset.y + offsetofstalks;
				m_TempButton.m_Button.QuadBatch.ObjectPtr.transform.localPosition = (Vector3)offsetpos;
				m_TempButton.m_Button.RecalculateBounds();

                // update the sequel button
                Vector3 fboffsetpos = offsetpos;
                // The sequel button and picture appear only at three stars, 350 units to the
                // right, or to the left for a flipped leaf; below that they and the sequel label
                // are hidden.
                fboffsetpos.y += 24;
                if( m_TempButton.StarsToShow >= 3 )
                {
                    m_TempButton.m_LabelFBText.Show();
                    if( !m_LeafPositions[tempappliedheight].Flipped )
                        fboffsetpos.x += 350;
                    else
                        fboffsetpos.x -= 350 ;
                    m_TempButton.m_NewSmallerButton.Show();
                    m_TempButton.m_NewSmallerButton.GlobalScale = 0.65f;
                    m_TempButton.m_NewSmallerButton.QuadBatch.ObjectPtr.transform.localPosition = fboffsetpos;
                    fboffsetpos.y += 22;
                    m_TempButton.m_SmallButtonPicture.Show();
                    m_TempButton.m_SmallButtonPicture.QuadBatch.ObjectPtr.transform.localPosition = fboffsetpos;
                    m_TempButton.m_SmallButtonPicture.AspectFit(enums._ORIGIN.BottomCenter, false, false);
                }else{
                    m_TempButton.m_LabelFBText.Hide();
                    m_TempButton.m_SmallButtonPicture.Hide();
                    m_TempButton.m_NewSmallerButton.Hide();
                    m_TempButton.m_NewSmallerButton.QuadBatch.ObjectPtr.transform.localPosition = fboffsetpos;
                }

				// update the stars
				if( m_TempButton.m_Stars != null )
				{
					// Stars, sequel stars, cage and locked stars add half the wrapped offset and
					// then double the sum, giving 2 * (slot + offset) + offsetofstalks, so they
					// move by the full scroll like the other parts.
					offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_TempButton.m_StarsOffset.x;
					offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_TempButton.m_StarsOffset.y + offsetofstalks/2 ; 
					m_TempButton.m_Stars.QuadBatch.ObjectPtr.transform.position = (Vector3)( offsetpos*2 );
					m_TempButton.m_Stars.AspectFit( enums._ORIGIN.BottomCenter, false, false );

                    // Sequel stars sit 177 units to the side, mirrored for flipped leaves, and 10
                    // lower before doubling, which is 354 and 20 after it.
                    if( m_TempButton.m_StarsFB != null )
                    {
                        if( !m_LeafPositions[tempappliedheight].Flipped )
                            offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_TempButton.m_StarsFBOffset.x + 177;
                        else
                            offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_TempButton.m_StarsFBOffset.x - 177;
                        offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_TempButton.m_StarsFBOffset.y + offsetofstalks/2 - 10; 
                        m_TempButton.m_StarsFB.QuadBatch.ObjectPtr.transform.position = (Vector3)( offsetpos*2 );
                        m_TempButton.m_StarsFB.AspectFit( enums._ORIGIN.BottomCenter, false, false );
                    }

					offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_CageOffset.x;
					offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_CageOffset.y + offsetofstalks/2 ; 
					m_TempButton.m_Cage.QuadBatch.ObjectPtr.transform.localPosition = (Vector3)( offsetpos*2 );
					m_TempButton.m_Cage.AspectFit( enums._ORIGIN.BottomCenter, false, false );

					offsetpos.x 				= m_ButtonPositionsArray[tempappliedheight].x + m_TempButton.m_StarsOffset.x;
					offsetpos.y 				= m_ButtonPositionsArray[tempappliedheight].y + m_TempButton.m_StarsOffset.y + offsetofstalks/2 ; 
					m_TempButton.m_GreenStars.QuadBatch.ObjectPtr.transform.localPosition = (Vector3)( offsetpos*2 );
					m_TempButton.m_GreenStars.AspectFit( enums._ORIGIN.BottomCenter, false, false );
				}

				// hideit hides the main parts of a button past the end of the pack list; a pack id
				// of 1000 or above hides the whole button.
				if( hideit )
				{
					m_TempButton.m_Button.Hide();
					m_TempButton.m_Cage.Hide();
					m_TempButton.m_Stars.Hide();
					m_TempButton.m_GreenStars.Hide();
					m_TempButton.m_Picture.Hide();
					m_TempButton.m_LabelText.Hide();
				}else{
					m_TempButton.m_Button.Show();
					m_TempButton.m_Picture.Show();
					m_TempButton.m_LabelText.Show();
				}

				if(  m_TempButton.m_PackID >= 1000)
                {
                    m_TempButton.Hide();
                }

				// Parts far outside the visible band are deactivated here; with _enableShow false
				// this pass never reactivates them.
				CheckAndHideMapObject( m_TempButton.m_Button, false );
				CheckAndHideMapObject( m_TempButton.m_Picture, false );
                CheckAndHideMapObject( m_TempButton.m_NewSmallerButton, false );
                CheckAndHideMapObject( m_TempButton.m_SmallButtonPicture, false );

				// end of updates
				tempappliedheight++;
		}

			// The loader scroller gets the repositioned buttons last.
			m_ButtonLoaderScroll.UpdateButtonIcons( m_ButtonPositions );
	}

	/// <summary>
	/// Deactivates an object whose local y is at or below -500 minus its Position y, or at or above
	/// 3500 minus it; for Position y 100 the kept band runs from -600 to 3400. Inside the band it
	/// is reactivated only when _enableShow is true, as stalks and leaves ask.
	/// </summary>
	void CheckAndHideMapObject( UIQuadObject _object, bool _enableShow )
	{
		if( _object.QuadBatch.ObjectPtr.transform.localPosition.y <= -500 - _object.Position.y ||
			_object.QuadBatch.ObjectPtr.transform.localPosition.y >= 3500 - _object.Position.y )
		{			
			_object.QuadBatch.ObjectPtr.SetActive(false);
		}else
		{
			if( _enableShow )
				_object.QuadBatch.ObjectPtr.SetActive(true);
		}
	}

	/// <summary>
	/// Destroys each button's quads and fonts and then empties the list.
	/// </summary>
	void DestroyButtons()
	{
		for( int i = 0; i < m_ButtonPositions.Count; ++i )
		{
			m_ButtonPositions[i].Destroy();
		}
		m_ButtonPositions.Clear();
	}
	#endregion
	#region leafs
	private CQuadBatch			m_Batch;
	Atlas_Image					m_Stars0;
	Atlas_Image					m_Stars1;
	Atlas_Image					m_Stars2;
	Atlas_Image					m_Stars3;
	Vector3 					m_OffsetPosition;
	Vector3 					m_TempPosition;
	/// <summary>
	/// Leaves, one per slot, and their base positions in half scale, without the 144 lift that
	/// CMapLeafPositions.Load adds to its own copy.
	/// </summary>
	private List<CMapLeafPositions>	m_LeafPositions;
	private List<Vector3>		m_OriginalLeafPosition;
	/// <summary>
	/// Star-count leaf images for none, one, two and three stars; three stars use the plain dual
	/// leaf.
	/// </summary>
	void LoadLeafGraphics()
	{
		m_Stars0 = CAtlasManager.Instance.Image( "dual_leaf_0stars.png" , false );
		m_Stars1 = CAtlasManager.Instance.Image( "dual_leaf_1star.png" , false );
		m_Stars2 = CAtlasManager.Instance.Image( "dual_leaf_2stars.png" , false );
		m_Stars3 = CAtlasManager.Instance.Image( "dual_leaf.png" , false );
	}
	/// <summary>
	/// Halves the position once; the halved value goes both to the leaf, which raises its own copy
	/// by 144, and to m_OriginalLeafPosition, which keeps it unraised.
	/// </summary>
	void AddLeaf( string _resource, Vector3 _position, bool _flip, float _scale )
	{
		_position /= 2;
		CMapLeafPositions newposition = new CMapLeafPositions();
		newposition.Load( _resource, _position, _flip, _scale );
		m_OriginalLeafPosition.Add( _position );

		m_LeafPositions.Add( newposition );
	}
	/// <summary>
	/// Adds the 22 leaves of one column copy, all at scale 0.9; every leaf with a negative x is
	/// flipped to face the other way.
	/// </summary>
	void AddLeafPositions( float _offset )
	{
		AddLeaf( "dual_leaf.png", new Vector3( 358 , 0 + _offset, 0), false , 0.9f );
		
		AddLeaf( "dual_leaf.png", new Vector3( -354 , 128 + _offset, 0), true , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( 250 , 524 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -370 , 914 + _offset, 0), true , 0.9f );
		
		AddLeaf( "dual_leaf.png", new Vector3( 234 , 1256 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -320 , 1510 + _offset, 0), true , 0.9f );
		
		AddLeaf( "dual_leaf.png", new Vector3( 342 , 2048 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -340 , 2158 + _offset, 0), true , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( 316 , 2558 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -340 , 2592 + _offset, 0), true , 0.9f );
		
		AddLeaf( "dual_leaf.png", new Vector3( -330 , 2982 + _offset, 0), true , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( 280 , 3028 + _offset, 0), false , 0.9f );
	
		AddLeaf( "dual_leaf.png", new Vector3( 314 , 3426 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -330 , 3568 + _offset, 0), true , 0.9f );

		AddLeaf( "dual_leaf.png", new Vector3( 370 , 4116 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -322 , 4196 + _offset, 0), true , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( 370 , 4570 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -304 , 4664 + _offset, 0), true , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -330 , 5096 + _offset, 0), true , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( 330 , 5216 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( 342 , 5660 + _offset, 0), false , 0.9f );
		AddLeaf( "dual_leaf.png", new Vector3( -320 , 5770 + _offset, 0), true , 0.9f );
	}
	/// <summary>
	/// Swaps the leaf at _id to the image for its star count and sets the offset added when the
	/// leaf is placed: x -124 for zero or fewer stars and for one star, -80 for two, none for three
	/// or more. UpdateLeaf then reapplies flip and scale; _id must be valid in m_LeafPositions.
	/// </summary>
	void ModifyLeafGraphic( int _id, int _starcount )
	{
			if( _starcount <= 0 )
			{
				UIQuadObject pic = m_LeafPositions[_id].Leaf;
				Util.CheckQuadImage( ref pic , m_Stars0 );
				m_LeafPositions[_id].OffsetPosition = new Vector3( -124, -30, 0 );
			}else if( _starcount == 1 )
			{
				UIQuadObject pic = m_LeafPositions[_id].Leaf;
				Util.CheckQuadImage( ref pic , m_Stars1 );
				m_LeafPositions[_id].OffsetPosition = new Vector3( -124, -46, 0 );
			}else if( _starcount == 2 )
			{
				UIQuadObject pic = m_LeafPositions[_id].Leaf;
				Util.CheckQuadImage( ref pic , m_Stars2 );
				m_LeafPositions[_id].OffsetPosition = new Vector3( -80, -46, 0 );
			}else if( _starcount >= 3 )
			{
				UIQuadObject pic = m_LeafPositions[_id].Leaf;
				Util.CheckQuadImage( ref pic , m_Stars3 );
				m_LeafPositions[_id].OffsetPosition = new Vector3( 0, 0, 0 );
			}

		m_LeafPositions[_id].UpdateLeaf();
	}
	/// <summary>
	/// Places leaves the same way as stalks: the offset wraps at 24 * 512 = 12288, and once the
	/// first leaf would sit at -6144 or lower every leaf is lifted by 6144. Example: a scroll of
	/// -10000 puts leaf 0 (base y 0) at -10000, so all leaves get +6144 and leaf 0 lands at -3856.
	/// Flipped leaves mirror the x of their offset.
	/// </summary>
	void UpdateLeafPositions()
	{
		float wrapHeight 			= m_Stalks.Length * 512;
		float offsety 		= (int)(m_ScrollOffset % wrapHeight); // 512 is the offset of each stalk image approximate amount
		
		m_OffsetPosition 	= m_OriginalLeafPosition[0];
		m_OffsetPosition.y 	= m_OriginalLeafPosition[0].y + offsety;
		
		if( m_OffsetPosition.y <= -6144 )	// if the pictures no longer need to go up
		{
			for(int i = 0 ; i < m_LeafPositions.Count; ++i)
			{	
				m_OffsetPosition.x = m_OriginalLeafPosition[i].x;
				m_OffsetPosition.y = m_OriginalLeafPosition[i].y + offsety; 
				
				// connected to the less than zero point so once below zero then go back
				// upto the top by actually adding the modulo offset for each image
				m_OffsetPosition.y += 6144;

				m_TempPosition = m_LeafPositions[i].OffsetPosition;
				if( m_LeafPositions[i].Flipped )
				{
					m_TempPosition.x = -m_LeafPositions[i].OffsetPosition.x;
				}

				m_LeafPositions[i].Leaf.QuadBatch.ObjectPtr.transform.localPosition = m_OffsetPosition + m_TempPosition;
				CheckAndHideMapObject( m_LeafPositions[i].Leaf, true );
			}
		}else{
			for(int i = 0 ; i < m_LeafPositions.Count; ++i)
			{
				m_OffsetPosition.x = m_OriginalLeafPosition[i].x;
				m_OffsetPosition.y = m_OriginalLeafPosition[i].y + offsety;

				m_TempPosition	= m_LeafPositions[i].OffsetPosition;
				if( m_LeafPositions[i].Flipped )
				{
					m_TempPosition.x = -m_LeafPositions[i].OffsetPosition.x;
				}

				m_LeafPositions[i].Leaf.QuadBatch.ObjectPtr.transform.localPosition = m_OffsetPosition + m_TempPosition;
				CheckAndHideMapObject( m_LeafPositions[i].Leaf, true );
			}
		}
	}
	void DestroyLeafs()
	{
		for( int i = 0; i < m_LeafPositions.Count; ++i )
		{
			m_LeafPositions[i].Destroy();
		}
		m_LeafPositions.Clear();
	}
	#endregion
	#region stalks
	private List<Vector3>					m_StalkPosition;
	public readonly float[] 				OFFSETS;
	/// <summary>
	/// Resyncs m_ScrollOffset from the swiper and runs a full pass with the stalks forced to move.
	/// </summary>
	public void ForceStalksUpdate()
	{
		m_Dragging 		= true;
		m_ScrollOffset 	= -CSwiper.Instance.OffsetPosition.y;
		UpdateStalks();
	}
	/// <summary>
	/// Stalks move only while dragging or during swiper inertia, but buttons and leaves are
	/// repositioned on every call. With 256 as the first stalk's stored y, a scroll of -7000 gives
	/// 256 - 7000 = -6744, at or below -6144, so every stalk is lifted 6144 and the first lands at
	/// -600. Each stalk's x gets its OFFSETS entry.
	/// </summary>
	public void UpdateStalks()
	{
		if( m_Dragging || CSwiper.Instance.DragState == CSwiper._DragState.CalcInertia )
		{
			float wrapHeight 			= m_Stalks.Length * 512;
			float offsety 		= (int)(m_ScrollOffset % wrapHeight);
		
			m_StartPosition.x 	= m_StalkPosition[0].x + OFFSETS[0];
			m_StartPosition.y 	= m_StalkPosition[0].y + offsety; 

			if( m_StartPosition.y <= -6144 )
			{
				for(int i = 0 ; i < m_Stalks.Length; ++i)
				{	
					m_StartPosition.x = m_StalkPosition[i].x + OFFSETS[i];
					m_StartPosition.y = m_StalkPosition[i].y + offsety; 

					m_StartPosition.y += 6144;

					m_Stalks[i].QuadBatch.ObjectPtr.transform.localPosition = m_StartPosition;
					CheckAndHideMapObject( m_Stalks[i], true );
				}
			}else{
				for(int i = 0 ; i < m_Stalks.Length; ++i)
				{
					m_StartPosition.x = m_StalkPosition[i].x + OFFSETS[i];
					m_StartPosition.y = m_StalkPosition[i].y + offsety; 

					m_Stalks[i].QuadBatch.ObjectPtr.transform.localPosition = m_StartPosition;
					CheckAndHideMapObject( m_Stalks[i], true );
				}
			}
		}

		UpdateButtonPositions();
		UpdateLeafPositions();
	}
	#endregion
	#region subclass
	/// <summary>
	/// One map slot's visuals: main button and picture, a smaller sequel button and picture, the
	/// pack and sequel labels, and star, sequel star, cage and locked-star quads. Load must run
	/// first; the star quads are created lazily by CheckStarsDisplay, which Load calls.
	/// </summary>
	public class CLevelButton
	{	 
		public UIQuadObject				m_Button;
        public UIQuadObject             m_NewSmallerButton;
        Texture2D                       m_Texture;
        public UIQuadObject             m_Picture;
        public UIQuadObject             m_SmallButtonPicture;
        public UIQuadObject             m_Stars;
        public UIQuadObject             m_StarsFB;
        public UIQuadObject             m_Cage;
        public UIQuadObject             m_GreenStars;
        public CLargeBitmapFont         m_LabelText;
		public CLargeBitmapFont			m_LabelFBText;

        /// <summary>
        /// Extra shift for the labels; UpdateButtonPositions zeroes it when the tutorial is not
        /// allowed.
        /// </summary>
        public Vector2                  m_TutorialOffsetPosition = Vector2.zero;

		int 		m_StarsToShow;

		public int 						m_PackID;
		public Vector3					m_OriginalPosition 	= Vector3.zero;
		/// <summary>
		/// Both star offsets are replaced per medal by CheckStarsDisplay and ModifyFBStars.
		/// </summary>
		public Vector3 					m_StarsOffset 		= new Vector3( 0, 130, 0 );
		public Vector3 					m_StarsFBOffset 	= new Vector3( 0, 130, 0 );

		int 		m_LabelOffsetID;
        int         m_OriginalFrameCounter;
        int         m_UpdateFrameCounter;

		public CPackData				m_PackData;
		public int StarsToShow
		{
			get{ return m_StarsToShow; }
			set{ m_StarsToShow = value; }
		}
		public int LabelOffsetID
		{
			get{ return m_LabelOffsetID; }
			set{ m_LabelOffsetID = value; }
		}
		public int OriginalFrameCounter
		{
			get{ return m_OriginalFrameCounter; }
			set{ m_OriginalFrameCounter = value; }
		}
		public int UpdateFrameCounter
		{
			get{ return m_UpdateFrameCounter; }
			set{ m_UpdateFrameCounter = value; }
		}
        /// <summary>
        /// Reloads the icon for m_PackID from Resources and sets both pictures to full UVs, 227
        /// square for the main picture and 140 for the sequel picture.
        /// </summary>
        public void UpdatePicturePackIcon()
        {
            m_Texture = (Texture2D)Resources.Load( "data/packicons/"+m_PackID.ToString() );

            m_Picture.MaterialPtr.mainTexture = m_Texture;
            m_Picture.SetUV( 0,0,1,1 );
            m_Picture.SetSize( new Vector2( 227,227 ) );
            m_Picture.AspectFit( enums._ORIGIN.BottomCenter, false, false );

            m_SmallButtonPicture.MaterialPtr.mainTexture = m_Texture;
            m_SmallButtonPicture.SetUV( 0,0,1,1 );
            m_SmallButtonPicture.SetSize( new Vector2( 140,140 ) );
            m_SmallButtonPicture.AspectFit( enums._ORIGIN.BottomCenter, false, false );
        }

		/// <summary>
		/// Builds the slot's quads and labels at _position raised by 144. The pack icon comes from
		/// data/packicons/ plus the pack id when Resources has it, otherwise from the atlas image
		/// missing.png; the sequel picture shares the main picture's material. The sequel label
		/// uses the title of pack id + 1000 when that pack exists, else the pack name.
		/// </summary>
		public void Load( CPackData _pack , int _id, int _packid, string _name, Vector3 _position )
		{
			m_PackData 				= _pack;
			m_PackID				= _packid;

            _position.y             += 144;

			m_OriginalPosition 		= _position;
			Atlas_Image a = CAtlasManager.Instance.Image( "mapbutton.png", false );

			// button
			m_Button 				= Util.BuildQuad( "mapbutton.png", -2, null, _position, enums._ORIGIN.Center );
			Util.CheckQuadImage( ref m_Button, a );
			m_Button.SetSize( new Vector2( 420, 360 ) );
			m_Button.AspectFit( enums._ORIGIN.BottomCenter, false, false );

            m_NewSmallerButton 				= Util.BuildQuad( "mapbutton.png", -2, null, _position, enums._ORIGIN.Center );
            // The smaller button shares the main button's material.
            m_NewSmallerButton.MaterialPtr = m_Button.MaterialPtr;
            m_NewSmallerButton.QuadBatch.ObjectPtr.name = "QuadBatch_MapButton.png (Small)";
            Util.CheckQuadImage( ref m_NewSmallerButton, a );
            m_NewSmallerButton.SetSize( new Vector2( 420, 360 ) );
            m_NewSmallerButton.AspectFit( enums._ORIGIN.BottomCenter, false, false );

			// picture
            string texturePlusFilename = "data/packicons/"+m_PackID.ToString();
            if( Resources.Load( texturePlusFilename ) != null )
            {
                m_Texture = new Texture2D( 4,4, TextureFormat.RGB24, false);
                m_Texture.wrapMode = TextureWrapMode.Clamp;
                m_Texture = (Texture2D)Resources.Load( texturePlusFilename );

                Util.BuildUniqueQuad( ref m_Picture, m_Texture, -4, _position, enums._ORIGIN.Center );
                m_Picture.QuadBatch.ObjectPtr.name = "UniqueQuadBatch_"+_name;
                m_Picture.SetUV( 0,0,1,1 );
                m_Picture.AspectFit( enums._ORIGIN.BottomCenter, false, false );
			    m_Picture.SetSize( new Vector2( 227, 227 ) );

                 // picture
                Util.BuildUniqueQuad( ref m_SmallButtonPicture, m_Texture, -4, _position, enums._ORIGIN.Center );
                m_SmallButtonPicture.MaterialPtr = m_Picture.MaterialPtr;
                m_SmallButtonPicture.QuadBatch.ObjectPtr.name = "UniqueQuadBatch_"+_name;
                m_SmallButtonPicture.AspectFit( enums._ORIGIN.BottomCenter, false, false );
                m_SmallButtonPicture.SetSize( new Vector2( 227, 227 ) );
            }else{
                a = CAtlasManager.Instance.Image( "missing.png", false );
                Util.BuildUniqueQuad( ref m_Picture, a.Sheet.TexturePtr, -4, _position, enums._ORIGIN.Center );
                m_Picture.SetUV( a.UV );
                m_Picture.SetSize( new Vector2( 227, 227 ) );
                m_Picture.AspectFit( enums._ORIGIN.BottomCenter, false, false );

                Util.BuildUniqueQuad( ref m_SmallButtonPicture, a.Sheet.TexturePtr, -4, _position, enums._ORIGIN.Center );
                m_SmallButtonPicture.MaterialPtr = m_Picture.MaterialPtr;
                m_SmallButtonPicture.SetUV( a.UV );
                m_SmallButtonPicture.SetSize( new Vector2( 227, 227 ) );
                m_SmallButtonPicture.AspectFit( enums._ORIGIN.BottomCenter, false, false );
            }

			// The main picture is scaled up by 1.3 and the sequel picture drawn at 0.65.
			m_Picture.GlobalScale = 1.3f;
            m_SmallButtonPicture.GlobalScale = 0.65f;
			// label
			m_LabelText = new CLargeBitmapFont();
			m_LabelText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
			m_LabelText.Colour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
			m_LabelText.SetDetails(_name, new Vector2(_position.x, _position.y - 86), 0.25f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -4.0f);
			m_LabelText.ModifyAnchor( enums._ORIGIN.BottomCenter );

            // label FB
            CPackData fbpack = CParse.Instance.FindPack( m_PackID + 1000 );
            m_LabelFBText = new CLargeBitmapFont();
            m_LabelFBText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
            m_LabelFBText.Colour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
            if( fbpack != null )
            {
                string fblabel = fbpack.GetCorrectTitleFromLanguage();
                m_LabelFBText.SetDetails(fblabel, new Vector2(_position.x, _position.y - 86), 0.18f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -4.0f);
            }else{
                m_LabelFBText.SetDetails(_name, new Vector2(_position.x, _position.y - 86), 0.18f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -4.0f);
            }
			m_LabelFBText.ModifyAnchor( enums._ORIGIN.BottomCenter );
            
			// Stars are set up after m_PackID and m_PackData are stored, since CheckStarsDisplay
			// reads both.
			CheckStarsDisplay( m_PackData, m_PackID, m_OriginalPosition );

			m_StarsToShow = CParse.Instance.HowManyStarsDoesUserHave( _packid );
		}
		/// <summary>
		/// Decides lock and medal display. A pack with no stars that is not the first pack is
		/// locked, with cage and green stars, when the previous pack lacks a silver star. Otherwise
		/// the gold, silver or bronze image is shown with its own offset, gold also showing the
		/// sequel's medals; with no medal the cage shows unless this is the first pack or the
		/// previous pack has stars. While the pack list is empty only the lock check runs.
		/// </summary>
		public void CheckStarsDisplay( CPackData _pack, int _packid, Vector3 _position)
		{
			m_PackData = _pack;

			// stars
			if( m_Stars == null)
			{
				// Created once; later calls reuse these quads.
				m_Stars 				= Util.BuildQuad(  Game.Instance.m_3Stars , -5, null, Vector3.zero , enums._ORIGIN.Center );
				Util.CheckQuadImage( ref m_Stars, Game.Instance.m_3Stars );
				m_GreenStars		= Util.BuildQuad( Game.Instance.m_LockedStars , -5, null, Vector3.zero , enums._ORIGIN.Center );
				m_GreenStars.Hide();
				m_Cage				= Util.BuildQuad( Game.Instance.m_GreenCage, -7, null, Vector3.zero , enums._ORIGIN.Center );
				m_Cage.SetSize( new Vector2( 489.5f, 245.3f ) );
				m_Cage.Hide();
			}

            if( m_StarsFB == null)
            {
                m_StarsFB               = Util.BuildQuad(  Game.Instance.m_3Stars , -5, null, Vector3.zero , enums._ORIGIN.Center );
                Util.CheckQuadImage( ref m_StarsFB, Game.Instance.m_3Stars );
            }

			// The lock tests use m_PackID while the medal tests below use _packid; every caller in
			// this class passes the same id for both.
			if( !CParse.Instance.DoesUserHaveAnyStars( m_PackID ) && !CParse.Instance.IsFirstPack(m_PackID) ) // show lock
			{
				// GetPreviousPack must return a pack for any pack that is not the first.
				CPackData prevPack = CParse.Instance.GetPreviousPack( m_PackID );
				if( !CParse.Instance.DoesUserHaveSilverStar( prevPack.m_PackID ) )
				{
					m_Stars.Hide();
                    m_StarsFB.Hide();
					m_StarsOffset = new Vector3( 0, 190, 0 );
					m_GreenStars.Show();
					m_Cage.Show();

					return;
				}
			}

			if( CParse.Instance.m_CompletePackList.Count > 0 )
			{
				bool bronze 	= CParse.Instance.UserData.DoWeHaveBronzePack( _packid );
				bool silver 	= CParse.Instance.UserData.DoWeHaveSilverPack( _packid );
				bool gold 		= CParse.Instance.UserData.DoWeHaveGoldPack( _packid );

                m_GreenStars.Hide();
				m_Cage.Hide();
				// Gold is tested first, so a pack holding several medal flags shows the highest.
				if( gold )
				{
					m_StarsOffset = new Vector3( 0, 190, 0 );
					m_Stars.Show();
					Util.CheckQuadImage( ref m_Stars, Game.Instance.m_3Stars );
                    ModifyFBStars( _packid );
				}else if( silver )
				{
					m_StarsOffset = new Vector3( -18, 190, 0 );
					m_Stars.Show();
					Util.CheckQuadImage( ref m_Stars, Game.Instance.m_2Stars );
                    m_StarsFB.Hide();
				}else if( bronze )
				{
					m_StarsOffset = new Vector3( -37, 186, 0 );
					m_Stars.Show();
					Util.CheckQuadImage( ref m_Stars, Game.Instance.m_1Star );
                    m_StarsFB.Hide();					
				}else{
					m_StarsOffset = new Vector3( 0, 190, 0 );
					m_Stars.Hide();
					m_GreenStars.Show();
					m_Cage.Show();

					Util.CheckQuadImage( ref m_Stars, Game.Instance.m_3Stars );
                    m_StarsFB.Hide();
				}

				if( CParse.Instance.IsFirstPack( m_PackID ) )
				{
					m_Cage.Hide();
					m_GreenStars.Hide();
				}else
				{
					if( CParse.Instance.DoesPreviousPackHaveStars( m_PackID ) ) // hide green stars but keep with normal
					{
						m_Cage.Hide();
						m_GreenStars.Hide();
					}
				}
			}		
		}

        /// <summary>
        /// Shows the highest medal of the sequel pack (id + 1000) in m_StarsFB with a per-medal
        /// offset, or hides it when there is none.
        /// </summary>
        void ModifyFBStars( int _packid )
        {
            int fb_packid = _packid + 1000;
            bool bronze     = CParse.Instance.UserData.DoWeHaveBronzePack( fb_packid );
            bool silver     = CParse.Instance.UserData.DoWeHaveSilverPack( fb_packid );
            bool gold       = CParse.Instance.UserData.DoWeHaveGoldPack( fb_packid );

            if( gold )
            {
                m_StarsFBOffset = new Vector3( 0, 190, 0 );
                Util.CheckQuadImage( ref m_StarsFB, Game.Instance.m_3Stars );
                m_StarsFB.Show();
            }else if( silver )
            {
                m_StarsFBOffset = new Vector3( -18, 190, 0 );
                Util.CheckQuadImage( ref m_StarsFB, Game.Instance.m_2Stars );
                 m_StarsFB.Show();
            }else if( bronze )
            {
                m_StarsFBOffset = new Vector3( -37, 184, 0 );
                Util.CheckQuadImage( ref m_StarsFB, Game.Instance.m_1Star );
                m_StarsFB.Show();                   
            }else{
                m_StarsFB.Hide();
            }
        }

		public void Hide()
		{
			m_Button.Hide();
            m_NewSmallerButton.Hide();
			m_Picture.Hide();
            m_SmallButtonPicture.Hide();
			m_LabelText.Hide();
			m_LabelFBText.Hide();
			if( m_Stars != null)
			{
				m_Stars.Hide();
				m_GreenStars.Hide();
				m_Cage.Hide();
			}
            if( m_StarsFB != null)
            {
                m_StarsFB.Hide();
            }
		}
		/// <summary>
		/// Shows the button, sequel button and picture, then rebuilds the stars: they are hidden,
		/// CheckStarsDisplay reapplies the lock or medal state, and the medal image is shown if any
		/// medal is held. The sequel label and picture are left to UpdateButtonPositions.
		/// </summary>
		public void Show()
		{
			m_Button.Show();
            m_NewSmallerButton.Show();
			m_Picture.Show();
			if( m_Stars != null)
			{
				m_Stars.Hide();
				m_GreenStars.Hide();
				m_Cage.Hide();

				if( CParse.Instance.m_CompletePackList.Count > 0 )
				{
					CheckStarsDisplay( m_PackData, m_PackID, m_OriginalPosition );

					bool bronze 	= CParse.Instance.UserData.DoWeHaveBronzePack( m_PackID );
					bool silver 	= CParse.Instance.UserData.DoWeHaveSilverPack( m_PackID );
					bool gold 		= CParse.Instance.UserData.DoWeHaveGoldPack( m_PackID );
					
					if( bronze || silver || gold )
					{
						m_Stars.Show();
					}
				}
			}
			m_LabelText.Show();
		}
		/// <summary>
		/// Load must have run, since every star quad is dereferenced here.
		/// </summary>
		public void Destroy()
		{
            fenrolio.UIQuadBatcher.Instance.Destroy( m_NewSmallerButton.QuadBatch , true );
			fenrolio.UIQuadBatcher.Instance.Destroy( m_Button.QuadBatch , true );
			fenrolio.UIQuadBatcher.Instance.Destroy( m_Picture.QuadBatch , true );
			fenrolio.UIQuadBatcher.Instance.Destroy( m_Stars.QuadBatch , true );
            fenrolio.UIQuadBatcher.Instance.Destroy( m_StarsFB.QuadBatch , true );
			Util.Destroy( ref m_LabelText );
			Util.Destroy( ref m_LabelFBText );
		}
	}
	/// <summary>
	/// One leaf quad with its flip, scale and the star-image offset that UpdateLeafPositions adds.
	/// </summary>
	public class CMapLeafPositions
	{
		UIQuadObject 							m_Leaf;
		bool 									m_Flipped;
		Vector3 								m_OriginalPosition 	= Vector3.zero;
		Vector3 								m_OffsetPosition 	= Vector3.zero;
		float 									m_GlobalScale 		= 1f;
		public UIQuadObject Leaf
		{
			get{ return m_Leaf; }
		}
		public Vector3 OriginalPosition
		{
			get{ return m_OriginalPosition; }
			set{ m_OriginalPosition = value; }
		}
		public Vector3 OffsetPosition
		{
			get{ return m_OffsetPosition; }
			set{ m_OffsetPosition = value; }
		}
		public bool Flipped
		{
			get{ return m_Flipped; }
			set{ m_Flipped = value; }
		}
		public float GlobalScale
		{
			get{ return m_GlobalScale; }
			set{ m_GlobalScale = value; }
		}
		/// <summary>
		/// Raises its own copy of the position by 144, like CLevelButton.Load, then builds the quad
		/// and applies flip and scale.
		/// </summary>
		public void Load(string _resource, Vector3 _position, bool _flip, float _scale )
		{
			_position.y 					+= 144;

			m_Flipped						= _flip;
			m_GlobalScale					= _scale;
			m_OriginalPosition 				= _position;
			m_Leaf 							= Util.BuildQuad( _resource, -1, null,  _position , enums._ORIGIN.Center );
			m_Leaf.AspectFit( enums._ORIGIN.BottomCenter, false, false );

			UpdateLeaf();
		}		
		/// <summary>
		/// A flipped leaf gets the width it reads from Size negated, mirroring the image; the scale
		/// is applied either way.
		/// </summary>
		public void UpdateLeaf()
		{
			if( m_Flipped )
			{
				m_Leaf.SetSize( new Vector2( -m_Leaf.Size.x, m_Leaf.Size.y ) );
				m_Leaf.GlobalScale = m_GlobalScale;
			}else{
				m_Leaf.SetSize( new Vector2( m_Leaf.Size.x, m_Leaf.Size.y ) );
				m_Leaf.GlobalScale = m_GlobalScale;
			}
		}
		public void Hide()
		{
			m_Leaf.Hide();
		}
		public void Show()
		{
			m_Leaf.Show();
		}
		public void Destroy()
		{
			fenrolio.UIQuadBatcher.Instance.Destroy( m_Leaf.QuadBatch , true );
		}
	}
	#endregion
}
