/*
 * Drives the pre-game popup shown before a level pack starts: a sliding panel group with the pack
 * title, a star milestone line, the pack's booster icon, a Lets Go button and five-row world and
 * monthly leaderboards. Initialise builds every element once into m_PanelGroup and leaves the
 * group hidden. Show resets the group and calls LoadLeaderboardData, which requests scores and
 * performance through CParse, restyles the panel for the player's star level and grays out the
 * button. FixedUpdate waits 15 calls before sliding the group on, fills the leaderboard rows once
 * CParse reports them loaded and, once a control has set m_ModifyPanel, switches to the next game
 * state after the slide-off. Update polls FB login state and friend images, unlocks the button
 * when data arrives, and turns presses on the close, Lets Go and booster controls into those
 * slide-off requests.
 */
using UnityEngine;

public class CPreGame : CBaseClass
{
	//-------------------------------------------------------------------------
	private UIQuadObject m_SelectBoosters;
	private UIQuadObject m_BoosterIcon;
	private UIQuadObject m_TextBar;

	/// <summary>
	/// m_SmallStar marks the next star to earn: LoadLeaderboardData swaps its image to purple,
	/// green or pink for a bronze, silver or gold target. For a pack that already has gold it is
	/// hidden and m_FaceBackground is shown in its place.
	/// </summary>
	private UIQuadObject m_SmallStar;
	private UIQuadObject m_FaceBackground;

	/// <summary>
	/// The Lets Go button's Alpha doubles as its enabled state, because Update acts on a press only
	/// at Alpha &gt;= 1. LoadLeaderboardData sets 0.25, and it returns to 1 when data loads or when
	/// the pack already has a silver or gold star.
	/// </summary>
	private UIQuadObject m_LetsGoButton;
	private UIQuadObject m_LargePanel;
	private UIQuadObject m_CloseButton;
	private UIQuadObject m_SmallPanel;
	/// <summary>
	/// Built at 2.05 scale and 0.8 alpha, but FixedUpdate hides it at the start of every call and
	/// LoadLeaderboardData hides it too.
	/// </summary>
	private UIQuadObject m_PanelCover;

	/// <summary>
	/// The fairy, speech bubble, FB icon and m_FacebookLogin are hidden at the top of every
	/// FixedUpdate; the frame-counter block there only moves them for the iOSPreGamePanel and
	/// SequelFacebook panel types.
	/// </summary>
	private UIQuadObject m_Fairy;
	private UIQuadObject m_FairySpeechBubble;
	private UIQuadObject m_FacebookIcon;

	/// <summary>
	/// Small mirrored fairy portrait drawn over m_FaceBackground; FixedUpdate shows it only while
	/// FB is not logged in and m_FaceBackground is visible.
	/// </summary>
	private UIQuadObject m_FairyFaceIcon;

	/// <summary>
	/// Bounce on m_LetsGoButton. It is built disabled, reset and disabled again by
	/// LoadLeaderboardData, and enabled by Update once the data gate opens.
	/// </summary>
	private CBounce m_LetsGoButtonBounce;
	/// <summary>
	/// Created together with m_LargePanel when the panel first appears; Hide destroys it and sets
	/// it to null.
	/// </summary>
	private fenrolio.CQuadBatch m_Panel; // The panel that contains the level
	private CLargeBitmapFont m_Title;
	private CLargeBitmapFont m_MilestoneText;
	private CLargeBitmapFont m_FastestFriendsText;
	private CLargeBitmapFont m_WorldBestText;
	private CLargeBitmapFont m_MonthlyBestText;
	private CLargeBitmapFont m_FacebookLogin;

	private CLargeBitmapFont m_SelectBoostersText;
	private CLargeBitmapFont m_LetsGoText;
	/// <summary>
	/// Guards the once-per-load call to CheckUserAboveYourTime in Update; LoadLeaderboardData and
	/// the forced reload clear it so the check runs again on new data.
	/// </summary>
	private bool m_HaveWeCheckUserAboveYou;
	/// <summary>
	/// Set together with m_NewPanel whenever a control starts the slide-off; FixedUpdate clears it
	/// after the group reaches Finished and it has switched state.
	/// </summary>
	private bool m_ModifyPanel;
	/// <summary>
	/// Non-null only while m_LargePanel exists, so it also tells FixedUpdate to build the panel and
	/// tells Hide to destroy it.
	/// </summary>
	private UnityEngine.Material m_PanelMaterial;
	/// <summary>
	/// False until Update has applied the face texture of FriendAboveYou; CheckUserAboveYourTime
	/// and the forced reload clear it so the texture is applied again.
	/// </summary>
	private bool m_HaveWeGotTheFriendImage;
	/// <summary>
	/// Destination after the slide-off: None starts the level, Map returns to the map, and
	/// BuyBooster sets the BuyBooster state.
	/// </summary>
	private CGame_Panels._PanelType m_NewPanel = CGame_Panels._PanelType.None;

	/// <summary>
	/// Set once Update has computed the pack's average time and enabled the button bounce for this
	/// showing; Show clears it.
	/// </summary>
	private bool m_MixedImages = false;
	/// <summary>
	/// Seconds left before presses on the small panel, Lets Go and close controls are read.
	/// LoadLeaderboardData sets 1.0 and Update counts it down, clamped to 0..1.
	/// </summary>
	private float m_ClickTimer = 0.0f;
	private bool m_ViewingWorldsBest = true;

	/// <summary>
	/// Lets FixedUpdate switch state without waiting for the slide-off to reach Finished. Only the
	/// Lets Go press sets it, and only Show clears it.
	/// </summary>
	private bool m_ForceFinish = false;

	private CGroup m_PanelGroup = null;

	/// <summary>
	/// FixedUpdate calls left, after the panel has appeared, before the booster icon is shown.
	/// LoadLeaderboardData sets 5, and FixedUpdate runs it down to -1.
	/// </summary>
	private int m_FrameCounter = 0;

	/// <summary>
	/// FixedUpdate calls to wait before the group slides on. Show sets 15, and FixedUpdate returns
	/// early until the count runs out.
	/// </summary>
	private int m_AppearCounter = 0;

	//-------------------------------------------------------------------------
	private int m_LinesNeeded = 0;

	/// <summary>
	/// Five rows each for the world, monthly and friends leaderboards. Every loop over them assumes
	/// five rows, either through Length or through a literal 5.
	/// </summary>
	private CHighScores[] m_WorldsBestName = new CHighScores[5];
	private CHighScores[] m_MonthlyBestName = new CHighScores[5];
	private CHighScores[] m_FastestFriendsName = new CHighScores[5];
	/// <summary>
	/// Each flag latches after FixedUpdate fills the rows for its CParse load flag, so the rows are
	/// written once per load; LoadLeaderboardData and the forced reload clear them.
	/// </summary>
	private bool m_UpdatedWorldBestHighscores = false;
	private bool m_UpdatedFriendsHighscores = false;

	//-------------------------------------------------------------------------
	private bool m_ForceLeaderboardReload = false;
	private bool m_HaveWeReloadedLeaderboard = false;
	/// <summary>
	/// Holds the name and time text of one leaderboard row. Either font is null until the matching
	/// Create method runs, so Hide and Show skip null members.
	/// </summary>
	private class CHighScores
	{
		private CLargeBitmapFont m_Name = null;
		private CLargeBitmapFont m_Time = null;
		public CHighScores() { }
		public CLargeBitmapFont Name { get { return m_Name; } set { m_Name = value; } }
		public CLargeBitmapFont Time { get { return m_Time; } set { m_Time = value; } }
		public void Hide()
		{
			if (m_Name != null)
			{
				m_Name.Hide();
			}
			if (m_Time != null)
			{
				m_Time.Hide();
			}
		}
		public void Show()
		{
			if (m_Name != null)
			{
				m_Name.Show();
			}
			if (m_Time != null)
			{
				m_Time.Show();
			}
		}
		public void Destroy()
		{
			Util.Destroy(ref m_Name);
			Util.Destroy(ref m_Time);
		}
	}
	//-------------------------------------------------------------------------
	public UIQuadObject BoosterIcon
	{
		get
		{
			return m_BoosterIcon;
		}
	}
	/// <summary>
	/// FixedUpdate fades this text to 0.2 on the SequelFacebook panel; LoadLeaderboardData puts it
	/// back to 1.0.
	/// </summary>
	public CLargeBitmapFont SelectBoostersText
	{
		get
		{
			return (m_SelectBoostersText);
		}
	}

	//-------------------------------------------------------------------------
	public override void Initialise()
	{
		// Builds every element once and adds it to m_PanelGroup, so the group can slide, show,
		// hide and destroy them together. Content that changes with each showing is filled in
		// later by LoadLeaderboardData.
		base.Initialise();
		// YOffset lifts the upper controls by 550 units. The Select Boosters art at 1424 lands at
		// y=874, and the text bar at 992 lands at y=442, the same y that LoadLeaderboardData later
		// gives the milestone text.
		float YOffset = 550.0f;
		//---------------------------------------------------------------------
		m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());
		//---------------------------------------------------------------------
		m_SelectBoosters = Util.BuildQuad("popup/pregame/selectboosters.png", -300.0f, null, new Vector3(764.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
		m_SelectBoosters.GlobalScale = 0.85f;
		m_PanelGroup.Add(m_SelectBoosters);
		//---------------------------------------------------------------------
		m_TextBar = Util.BuildQuad("popup/pregame/text_bar.png", -305.0f, null, new Vector3(880.0f, 992.0f - YOffset), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_TextBar);
		m_SmallStar = Util.BuildQuad("popup/pregame/small_star_purple.png", -306.0f, null, new Vector3(444.0f, 992.0f - YOffset), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_SmallStar);
		m_FaceBackground = Util.BuildQuad("popup/pregame/face_background.png", -306.0f, null, new Vector3(402.0f, 992.0f - YOffset), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_FaceBackground);
		// The close button and the small panel use absolute y values without YOffset; the small
		// panel and its cover are centred at y=1700, among the leaderboard rows that run from
		// y=1625 to 1881.
		m_CloseButton = Util.BuildQuad("popup/pregame/closebutton.png", -300.0f, null, new Vector3(1334.0f, 118.0f), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_CloseButton);
		//---------------------------------------------------------------------
		m_LetsGoButton = Util.BuildQuad("popup/pregame/small_panel.png", -300.0f, null, new Vector3(768.0f, 1690.0f - YOffset), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_LetsGoButton);

		m_SmallPanel = Util.BuildQuad("popup/postgame/small_panel.png", -300.0f, null, new Vector3(768.0f, 1700.0f), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_SmallPanel);
		m_PanelCover = Util.BuildQuad("popup/postgame/small_panel_cover.png", -311.0f, null, new Vector3(768.0f, 1700.0f), enums._ORIGIN.Center);
		m_PanelCover.GlobalScale = 2.05f;
		m_PanelCover.Alpha = 0.8f;
		m_PanelGroup.Add(m_PanelCover);
		//---------------------------------------------------------------------
		Util.BuildUniqueQuad(ref m_Fairy, Game.Instance.m_FairyIcon, -315.0f, new Vector3(820.0f, 1920.0f, 0.0f), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_Fairy);
		m_Fairy.GlobalScale = 1.0f;

		Util.BuildUniqueQuad(ref m_FairyFaceIcon, Game.Instance.m_FairyIcon, -308.0f, new Vector3(402.0f, 992.0f - YOffset), enums._ORIGIN.Center);
		m_FairyFaceIcon.GlobalScale = 0.35f;
		m_FairyFaceIcon.FlipHorizontal();
		m_PanelGroup.Add(m_FairyFaceIcon);

		Util.BuildUniqueQuad(ref m_FairySpeechBubble, Game.Instance.m_FairySpeechBubble, -316.0f, new Vector3(760.0f, 1540.0f, 0.0f), enums._ORIGIN.Center);
		m_FairySpeechBubble.GlobalScale = 1.25f;
		m_PanelGroup.Add(m_FairySpeechBubble);

		m_FacebookIcon = Util.BuildQuad("facebook_icon.png", -317.0f, null, new Vector3(980.0f, 1466.0f), enums._ORIGIN.Center);
		m_FacebookIcon.GlobalScale = 1.25f;
		m_PanelGroup.Add(m_FacebookIcon);

		//---------------------------------------------------------------------
		m_Title = new CLargeBitmapFont();
		m_Title.Reference(CFontManager.Instance.Find(("72TartineBlack")));
		m_Title.Colour = new Color(0.847f, 0.321f, 0.545f, 1.0f);
		// The title starts as a single space and gets the pack's title in LoadLeaderboardData;
		// text wider than 800 units wraps with a 64-unit line gap.
		m_Title.SetDetails(" ", new Vector2(768.0f, 240.0f), 1.6f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f);
		m_Title.m_MaxWordWrapWidth = 800.0f;
		m_Title.m_HeightGap = 64.0f;
		m_PanelGroup.Add(m_Title);
		//---------------------------------------------------------------------
		m_MilestoneText = new CLargeBitmapFont();
		m_MilestoneText.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
		m_MilestoneText.Colour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		// The milestone line starts blank; LoadLeaderboardData, GetBestPerformanceData and
		// CheckUserAboveYourTime set its text and x position for each showing.
		m_MilestoneText.SetDetails(" ", new Vector2(886.0f, 992.0f - YOffset), 0.38f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f);
		m_MilestoneText.m_ForceSingleLineWidth = 650.0f;
		m_PanelGroup.Add(m_MilestoneText);
		//---------------------------------------------------------------------
		m_SelectBoostersText = new CLargeBitmapFont();
		m_SelectBoostersText.Reference(CFontManager.Instance.Find(("72TartineBlack")));
		m_SelectBoostersText.Colour = new Color(0.847f, 0.321f, 0.545f, 1.0f);
		m_SelectBoostersText.SetDetails(CLocalizedStrings.Instance.Get("STRING_SELECT_BOOSTER"), new Vector2(768.0f, 1210.0f - YOffset), 1.5f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -300.0f);
		m_PanelGroup.Add(m_SelectBoostersText);
		//---------------------------------------------------------------------
		m_LetsGoText = new CLargeBitmapFont();
		m_LetsGoText.Reference(CFontManager.Instance.Find(("72TartineBlack")));
		m_LetsGoText.Colour = new Color(0.847f, 0.321f, 0.545f, 1.0f);
		m_LetsGoText.SetDetails(CLocalizedStrings.Instance.Get("STRING_GO"), new Vector2(768.0f, 1690.0f - YOffset), 1.6f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -301.0f);
		m_PanelGroup.Add(m_LetsGoText);
		//---------------------------------------------------------------------
		m_FastestFriendsText = new CLargeBitmapFont();
		// Unlike the other texts, this one is not added to m_PanelGroup here, so the group's Show,
		// Hide and slides do not move it.
		m_FastestFriendsText.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
		m_FastestFriendsText.Colour = new Color(0.847f, 0.321f, 0.545f, 1.0f);
		m_FastestFriendsText.SetDetails(CLocalizedStrings.Instance.Get("STRING_FASTEST_FRIENDS"), new Vector2(480.0f, 1514.0f), 0.5f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f);
		m_FastestFriendsText.m_ForceSingleLineWidth = 500.0f;
		m_FastestFriendsText.Hide(); // only show the friends text if we are logged into facebook
		//---------------------------------------------------------------------
		m_WorldBestText = new CLargeBitmapFont();
		m_WorldBestText.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
		m_WorldBestText.Colour = new Color(0.847f, 0.321f, 0.545f, 1.0f);
		// The world and monthly headers start blank and get their titles from DisplayWorldsBest
		// and DisplayMonthlyBest. They sit at x=480 and x=1052, centred over the left row column
		// (240 to 722) and the right one (816 to 1290).
		m_WorldBestText.SetDetails(" ", new Vector2(480.0f, 1514.0f), 0.5f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f);
		m_WorldBestText.m_ForceSingleLineWidth = 500.0f;
		m_WorldBestText.ForceUpdate();
		m_PanelGroup.Add(m_WorldBestText);
		//---------------------------------------------------------------------
		m_MonthlyBestText = new CLargeBitmapFont();
		m_MonthlyBestText.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
		m_MonthlyBestText.Colour = new Color(0.847f, 0.321f, 0.545f, 1.0f);
		m_MonthlyBestText.SetDetails(" ", new Vector2(1052.0f, 1514.0f), 0.5f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f);
		m_MonthlyBestText.m_ForceSingleLineWidth = 500.0f;
		m_MonthlyBestText.ForceUpdate();
		m_PanelGroup.Add(m_MonthlyBestText);
		//---------------------------------------------------------------------
		m_FacebookLogin = new CLargeBitmapFont();
		m_FacebookLogin.Reference(CFontManager.Instance.Find(("72TartineBlack")));
		m_FacebookLogin.Colour = new Color(0.678f, 0.2666f, 0.5647f);
		// Login prompt, wrapped at 440 units with a 28-unit line gap; FixedUpdate rewrites its
		// text and position for the two FB-related panel types.
		m_FacebookLogin.SetDetails(CLocalizedStrings.Instance.Get("STRING_LOGINTOSAVE"), new Vector2(620.0f, 1380.0f), 0.85f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -317.0f);
		m_FacebookLogin.m_MaxWordWrapWidth = 440.0f;
		m_FacebookLogin.m_HeightGap = 28.0f;
		m_FacebookLogin.ForceUpdate();
		m_PanelGroup.Add(m_FacebookLogin);
		//---------------------------------------------------------------------
		for (int i = 0; i < m_WorldsBestName.Length; ++i)
		{
			// Only empty row holders are made here. The world and monthly rows get their fonts
			// right after this loop, while m_FastestFriendsName fonts come only from
			// CreateFastestFriendsHighscores.
			m_WorldsBestName[i] = new CHighScores();
			m_MonthlyBestName[i] = new CHighScores();
			m_FastestFriendsName[i] = new CHighScores();
		}
		CreateWorldsBestHighscores();
		CreateMonthlyBestHighscores();
		//---------------------------------------------------------------------
		m_LetsGoButtonBounce = new CBounce();
		m_LetsGoButtonBounce.Initialise(ref m_LetsGoButton, 10.0f, 0.6f, 0.85f, 0.3f, CBounce._ScaleType._EqualAxis);
		m_LetsGoButtonBounce.m_GlobalScaleOverride = 0.85f;
		m_LetsGoButtonBounce.UnhideOnStart = true;
		m_LetsGoButtonBounce.Enabled = false;
		//---------------------------------------------------------------------
		m_PanelGroup.Hide();
		// The group is hidden and then updated once, so it starts in the hidden state before the
		// first Show.
		m_PanelGroup.FixedUpdate();
		//---------------------------------------------------------------------
	}

	//-------------------------------------------------------------------------
	private void HideHighscores()
	{
		// Hides all fifteen row objects, friends rows included; ShowHighscores brings back only
		// the world and monthly rows.
		for (int i = 0; i < m_WorldsBestName.Length; ++i)
		{
			m_WorldsBestName[i].Hide();
			m_MonthlyBestName[i].Hide();
			m_FastestFriendsName[i].Hide();
		}
	}

	//-------------------------------------------------------------------------
	private void ShowHighscores()
	{
		for (int i = 0; i < m_WorldsBestName.Length; ++i)
		{
			m_WorldsBestName[i].Show();
			m_MonthlyBestName[i].Show();
		}
	}
	//-------------------------------------------------------------------------
	private void CreateFastestFriendsHighscores()
	{
		// Uses the same layout as the world rows: names left-aligned at x=240, times right-aligned
		// at x=722, rows 64 units apart, so row 3 sits at y=1625+3*64=1817. Each font is
		// force-updated right after SetDetails.
		for (int i = 0; i < m_FastestFriendsName.Length; ++i)
		{
			m_FastestFriendsName[i].Name = new CLargeBitmapFont();
			m_FastestFriendsName[i].Name.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
			m_FastestFriendsName[i].Name.ZOverride = -310.0f;
			m_FastestFriendsName[i].Name.Colour = new Color(0.678f, 0.2666f, 0.5647f);
			m_FastestFriendsName[i].Name.SetDetails("-", new Vector2(240.0f, 1625.0f + (i * 64)), 0.3f, 1.0f, CLargeBitmapFont._Alignment.LEFT, -305.0f);
			m_FastestFriendsName[i].Name.ForceUpdate();
			m_PanelGroup.Add(m_FastestFriendsName[i].Name);

			m_FastestFriendsName[i].Time = new CLargeBitmapFont();
			m_FastestFriendsName[i].Time.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
			m_FastestFriendsName[i].Time.ZOverride = -310.0f;
			m_FastestFriendsName[i].Time.Colour = new Color(0.678f, 0.2666f, 0.5647f);
			m_FastestFriendsName[i].Time.SetDetails("---.--", new Vector2(722.0f, 1625.0f + (i * 64)), 0.3f, 1.0f, CLargeBitmapFont._Alignment.RIGHT, -305.0f);
			m_FastestFriendsName[i].Time.ForceUpdate();
			m_PanelGroup.Add(m_FastestFriendsName[i].Time);
		}
	}
	//-------------------------------------------------------------------------
	private void UpdateFriendsBestHighScore()
	{
		//we need to ready the friends times 
		for (int i = 0; i < 5; ++i)
		{
			//clear out the first 5 list items
			m_FastestFriendsName[i].Name.ZOverride = -310.0f;
			// Every row is first reset to the '-' and '---.--' placeholders, so rows with no
			// qualifying friend keep them. The fonts must already exist from
			// CreateFastestFriendsHighscores.
			m_FastestFriendsName[i].Name.Text("-");
			m_FastestFriendsName[i].Name.ForceUpdate();
			m_FastestFriendsName[i].Time.ZOverride = -310.0f;
			m_FastestFriendsName[i].Time.Text("---.--");
			m_FastestFriendsName[i].Time.ForceUpdate();
		}

		// _currentZone is the next row to fill. It advances only for entries that pass the filter,
		// so skipped entries leave no gap in the table.
		int _currentZone = 0;
		int _maxLengthOfName = 0;
		string _nameOfPerson = string.Empty;
		bool _isWordTooLong = false;

		for (int i = 0; i < CParse.Instance.FastestFriends.Count; ++i)
		{
			_isWordTooLong = false;
			// Only friends whose Lines reach LinesForGoldStar are listed.
			if (CParse.Instance.FastestFriends[i].Lines >= CMetaData.Instance.LinesForGoldStar)
			{
				// A 20-character name keeps its first 16 characters and gets '...' added, giving
				// 19 characters; a name of 16 characters or fewer is used whole.
				_maxLengthOfName = (CParse.Instance.FastestFriends[i].Name.Length);
				if (_maxLengthOfName > 16)
				{
					_maxLengthOfName = 16;
					_isWordTooLong = true;
				}

				_nameOfPerson = CParse.Instance.FastestFriends[i].Name.Substring(0, _maxLengthOfName);

				if (_isWordTooLong)
				{
					_nameOfPerson += "...";
				}

				m_FastestFriendsName[_currentZone].Name.Text(_nameOfPerson);
				m_FastestFriendsName[_currentZone].Name.ForceUpdate();
				// Times use the format "0.00", so 7.5 shows as 7.50.
				m_FastestFriendsName[_currentZone].Time.Text(CParse.Instance.FastestFriends[i].Time.ToString("0.00"));
				m_FastestFriendsName[_currentZone].Time.ForceUpdate();
				_currentZone++;
				// Stops after the fifth row is filled, so the order of the source list decides who
				// appears.
				if (_currentZone >= 5)
				{
					break;
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	private void CreateWorldsBestHighscores()
	{
		// Builds the left column: names left-aligned at x=240, times right-aligned at x=722, one
		// row every 64 units from y=1625. Unlike the friends rows, these fonts are not
		// force-updated here.
		for (int i = 0; i < m_WorldsBestName.Length; ++i)
		{
			m_WorldsBestName[i].Name = new CLargeBitmapFont();
			m_WorldsBestName[i].Name.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
			m_WorldsBestName[i].Name.Colour = new Color(0.678f, 0.2666f, 0.5647f);
			m_WorldsBestName[i].Name.ZOverride = -310.0f;
			m_WorldsBestName[i].Name.SetDetails("-", new Vector2(240.0f, 1625.0f + (i * 64)), 0.3f, 1.0f, CLargeBitmapFont._Alignment.LEFT, -305.0f);
			m_PanelGroup.Add(m_WorldsBestName[i].Name);

			m_WorldsBestName[i].Time = new CLargeBitmapFont();
			m_WorldsBestName[i].Time.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
			m_WorldsBestName[i].Time.Colour = new Color(0.678f, 0.2666f, 0.5647f);
			m_WorldsBestName[i].Time.ZOverride = -310.0f;
			m_WorldsBestName[i].Time.SetDetails("---.--", new Vector2(722.0f, 1625.0f + (i * 64)), 0.3f, 1.0f, CLargeBitmapFont._Alignment.RIGHT, -305.0f);
			m_PanelGroup.Add(m_WorldsBestName[i].Time);
		}
	}
	//-------------------------------------------------------------------------
	private void CreateMonthlyBestHighscores()
	{
		// Builds the right column with the same rows and spacing as the world column, moved to
		// x=816 for names and x=1290 for times.
		for (int i = 0; i < m_MonthlyBestName.Length; ++i)
		{
			m_MonthlyBestName[i].Name = new CLargeBitmapFont();
			m_MonthlyBestName[i].Name.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
			m_MonthlyBestName[i].Name.Colour = new Color(0.678f, 0.2666f, 0.5647f);
			m_MonthlyBestName[i].Name.ZOverride = -310.0f;
			m_MonthlyBestName[i].Name.SetDetails("-", new Vector2(816.0f, 1625.0f + (i * 64)), 0.3f, 1.0f, CLargeBitmapFont._Alignment.LEFT, -305.0f);
			m_PanelGroup.Add(m_MonthlyBestName[i].Name);

			m_MonthlyBestName[i].Time = new CLargeBitmapFont();
			m_MonthlyBestName[i].Time.Reference(CFontManager.Instance.Find(("128BerlinSansFB")));
			m_MonthlyBestName[i].Time.Colour = new Color(0.678f, 0.2666f, 0.5647f);
			m_MonthlyBestName[i].Time.ZOverride = -310.0f;
			m_MonthlyBestName[i].Time.SetDetails("---.--", new Vector2(1290.0f, 1625.0f + (i * 64)), 0.3f, 1.0f, CLargeBitmapFont._Alignment.RIGHT, -305.0f);
			m_PanelGroup.Add(m_MonthlyBestName[i].Time);
		}
	}

	//-------------------------------------------------------------------------
	public override void FixedUpdate()
	{
		//initially hide the panelcover 
		m_PanelCover.Hide();
		// These are hidden at the start of every call, before any early return, so each call
		// begins with them off.
		m_Fairy.Hide();
		m_FairySpeechBubble.Hide();
		m_FacebookIcon.Hide();
		m_FacebookLogin.Hide();

		// This is to delay the appearance of the postgame after clicking complete screen so the particles have time to finish
		if (m_AppearCounter > 0)
		{
			// Show sets 15, so calls 1 to 14 only count down and return. The 15th call reaches 0,
			// builds the large panel if needed and starts the slide-on. Nothing below runs during
			// the wait, including the state switches that presses ask for.
			m_AppearCounter--;
			if (m_AppearCounter <= 0)
			{
				// The large panel is built from materials/PostGamePanel the first time the panel
				// appears after Initialise or after Hide, because Hide destroys it and clears
				// m_PanelMaterial.
				if (m_PanelMaterial == null)
				{
					m_PanelMaterial = (UnityEngine.Material)UnityEngine.Resources.Load("materials/PostGamePanel");
					m_LargePanel = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -101f, new UnityEngine.Vector3(768.0f, 716.0f), enums._ORIGIN.Center);
					m_LargePanel.Position = new UnityEngine.Vector3(768.0f, 716.0f);
					m_LargePanel.Dirty = true;
					m_PanelGroup.Add(m_LargePanel);
				}

				m_PanelGroup.Show();
				m_PanelGroup.State = CGroup._AnimState.SlidingOn;
			}
			else
			{
				return; // stop processing till we get to zero
			}
		}

		//this is another frame to wait, until we show the new booster ICON
		if (m_FrameCounter > 0)
		{
			// LoadLeaderboardData sets 5, and calls after the appearance count it through 4, 3, 2,
			// 1 and 0. At 0 the booster icon is shown and the counter is decremented again to -1.
			// This block, including the repositioning below, therefore runs five times per showing
			// and then stops.
			m_FrameCounter--;
			if (m_FrameCounter == 0)
			{
				if (m_BoosterIcon != null)
				{
					m_BoosterIcon.Show();
				}
				m_FrameCounter--;
			}

			// For iOSPreGamePanel, the login prompt, fairy, face icon, bubble and FB icon are put
			// back at their Initialise positions; the face icon's y=442 equals 992-550.
			if (Game.Instance.GamePanels.CurrentPanel == CGame_Panels._PanelType.iOSPreGamePanel)
			{
				string _FacebookText = CLocalizedStrings.Instance.Get("STRING_LOGINTOSAVE");
				m_FacebookLogin.Position = new Vector2(620.0f, 1380.0f);
				m_FacebookLogin.Text(_FacebookText, true);

				m_Fairy.Position = new Vector3(820.0f, 1920.0f, 0.0f);
				m_FairyFaceIcon.Position = new Vector3(402.0f, 442.0f);
				m_FairySpeechBubble.Position = new Vector3(760.0f, 1540.0f);
				m_FacebookIcon.Position = new Vector3(980.0f, 1466.0f, 0.0f);
			}
			else if (Game.Instance.GamePanels.CurrentPanel == CGame_Panels._PanelType.SequelFacebook)
			{
				// SequelFacebook moves the same elements up by 300 units, so the fairy goes from
				// y=1920 to 1620. It also fades the booster text and icon to 0.2, an alpha at
				// which Update ignores presses on the booster icon.
				float _Change = -300.0f;
				string _FacebookText = CLocalizedStrings.Instance.Get("STRING_SEQUELFACEBOOK");
				m_FacebookLogin.Position = new Vector2(620.0f, 1394.0f + _Change);
				m_FacebookLogin.Text(_FacebookText, true);

				m_Fairy.Position = new Vector3(820.0f, 1920.0f + _Change, 0.0f);
				m_FairySpeechBubble.Position = new Vector3(760.0f, 1540.0f + _Change);
				m_FacebookIcon.Position = new Vector3(980.0f, 1466.0f + _Change, 0.0f);

				m_SelectBoostersText.SetAlpha(0.2f);
				m_BoosterIcon.Alpha = 0.2f;
			}
		}

		// Work that waits for the slide animation to end: bouncing the Lets Go button and, for
		// logged-out players, the own-best milestone text and the fairy face.
		if (!m_PanelGroup.isAnimating)
		{
			m_LetsGoButtonBounce.Update();

			// CheckUserAboveYourTime returns at once when logged out, so here the milestone comes
			// from GetBestPerformanceData on every call, and the fairy face appears whenever the
			// gold-star face background is shown.
			if (FB.IsLoggedIn == false)
			{
				GetBestPerformanceData();
				if (m_FaceBackground.isVisible)
				{
					m_FairyFaceIcon.Show();
				}
				else
				{
					m_FairyFaceIcon.Hide();
				}
			}

			// Shown again on every call after the slide; CheckUserAboveYourTime hides it while it
			// picks a new friend target.
			m_MilestoneText.Show();
		}

		// m_ModifyPanel waits for the slide-off to reach Finished, while m_ForceFinish skips that
		// wait. The group is set to StaticOff and the panel hidden first, then m_NewPanel picks
		// the next game state.
		if ((m_ModifyPanel && m_PanelGroup.State == CGroup._AnimState.Finished) || m_ForceFinish)
		{
			m_ModifyPanel = false;
			m_PanelGroup.State = CGroup._AnimState.StaticOff;
			Game.Instance.GamePanels.HidePanel();

			//if we are coming from the panel, the booster was the No Booster, so we did not show this screen, meaning there is a possiblity we would have been low level
			//this will cause a crash so we must make sure it changes the state to the none mode.
			if (m_NewPanel == CGame_Panels._PanelType.None)
			{
				// None starts play: the map is hidden, level data is reset and the state is set to
				// None.
				Game.Instance.Main.HideMap();
				Game.Instance.Main.ResetLevelData();
				Game.Instance.Main.SetState(CGame_Panels._PanelType.None);
			}
			else if (m_NewPanel == CGame_Panels._PanelType.Map)
			{
				// Map returns to the map. Data loading is skipped, the friend face and grid images
				// are removed, and the map scroll is refreshed with scroll-to-pack turned off for
				// that one call. Scroll-to-pack is then turned back on with a 0.5 side-map timer,
				// and the swiper is reset last.
				Game.Instance.Main.SetState(CGame_Panels._PanelType.Map);
				Game.Instance.Main.IgnoreDataLoading = true;
				Game.Instance.Main.FaceOverlay.Hide();
				Game.Instance.Main.Grid.DeleteGridImages();
				//because we only go to the menu
				Game.Instance.Main.m_Map.m_EnableScrollToPack = false;
				Game.Instance.Main.m_Map.ForceMapScrollUpdate();
				Game.Instance.Main.m_Map.m_EnableScrollToPack = true;
				Game.Instance.Main.m_Map.m_DisableSideMapTimer = 0.5f;

				CSwiper.Instance.Reset();
			}
			else if (m_NewPanel == CGame_Panels._PanelType.BuyBooster)
			{
				Game.Instance.Main.SetState(CGame_Panels._PanelType.BuyBooster);
			}
		}

		// The group is advanced after the transition check, so a Finished state reached during
		// this update is acted on in the next call.
		Util.FixedUpdateClass(m_PanelGroup);

		// Each flag lets the rows be filled once per load. Both paths refresh the monthly and
		// world rows: whichever CParse flag turns true first fills them, and the other fills them
		// again with whatever is loaded by then.
		if (!m_UpdatedWorldBestHighscores && CParse.Instance.WorldBestScoresLoaded)
		{
			DisplayMonthlyBest();
			DisplayWorldsBest();
			m_UpdatedWorldBestHighscores = true;
		}

		if (!m_UpdatedFriendsHighscores && CParse.Instance.FriendsBestTimesLoaded)
		{
			DisplayMonthlyBest();
			DisplayWorldsBest();
			m_UpdatedFriendsHighscores = true;
		}

	}
	public override void Update()
	{
		base.Update();

		// Set when the face texture for FriendAboveYou is ready in this frame.
		bool _hasLoaded = false;

		//Used to check if we need to retrieve our local performance against 
		//people on our friends list (Facebook) as they are downloaded from the 
		//website by Parse.Com.
		if (FB.IsLoggedIn)
		{
			// A reload asked for by ForceLeaderboardReload waits until friend data has arrived. It
			// then recomputes the friend target, requests fresh data and clears the once-per-load
			// flags, so the check, the rows and the face image are all done again.
			if (m_ForceLeaderboardReload && CFacebookMain.Instance.FaceBook.FriendData.Count > 0)
			{
				CheckUserAboveYourTime();

				m_HaveWeCheckUserAboveYou = false;
				m_UpdatedWorldBestHighscores = false;
				LoadLeaderboardData();
				m_UpdatedFriendsHighscores = false;
				m_UpdatedWorldBestHighscores = false;
				m_HaveWeGotTheFriendImage = false;
				m_ForceLeaderboardReload = false;
			}
			if (m_HaveWeGotTheFriendImage == false && Game.Instance.Main.FriendAboveYou != null)
			{
				_hasLoaded = false;
				// The texture can come from two places: the player's own texture when the target
				// is the player, or otherwise the single friend image requested by
				// CheckUserAboveYourTime for that FaceBookID.
				if (FB.UserId == Game.Instance.Main.FriendAboveYou.FaceBookID && CFacebookMain.Instance.FaceBook.UserTexture != null)
				{
					_hasLoaded = true;
				}
				else if (FB.UserId != Game.Instance.Main.FriendAboveYou.FaceBookID && CFacebookMain.Instance.SingleFaceBookFriendImageLoaded)
				{
					_hasLoaded = true;
				}

				if (_hasLoaded)
				{
					// The overlay is sized to 244x244 at Z -307, and then the texture and the
					// friendcutout mask are applied to the shared FriendMaterial.
					Game.Instance.Main.FaceOverlay.ZOverride = -307.0f;
					Game.Instance.Main.FaceOverlay.SetSize(new Vector2(244.0f, 244.0f));
					Game.Instance.Main.FaceOverlay.Show();
					Util.Log(this, "We have got the new friend texture: " + Game.Instance.Main.FriendAboveYou.FaceBookID);
					if (Game.Instance.Main.FriendAboveYou.FaceBookID == FB.UserId)
					{
						Game.Instance.Main.FaceTexture = CFacebookMain.Instance.FaceBook.UserTexture;
					}
					else
					{
						Game.Instance.Main.FaceTexture = (Texture2D)CFacebookMain.Instance.FaceBook.GetFriendImageViaFacebookID(Game.Instance.Main.FriendAboveYou.FaceBookID);
					}
					Game.Instance.Main.FriendMaterial.SetTexture("_MainTex", Game.Instance.Main.FaceTexture);
					Game.Instance.Main.FriendMaterial.SetTexture("_MaskTex", (UnityEngine.Texture)UnityEngine.Resources.Load("textures/friendcutout"));
					m_HaveWeGotTheFriendImage = true;
					// Only a gold-star player, with m_LinesNeeded at 0, keeps the overlay shown;
					// for everyone else it is hidden again right after being set up.
					if (m_LinesNeeded == 0)
					{
						Game.Instance.Main.FaceOverlay.ZOverride = -307.0f;
						Game.Instance.Main.FaceOverlay.Show();
					}
					else
					{
						Game.Instance.Main.FaceOverlay.Hide();
					}
				}
			}
		}
		// The inner test reads as (world loaded AND friends loaded) OR logged out, so a logged-out
		// player never waits for the leaderboard downloads.
		if (CParse.Instance.hasDataLoaded || FB.IsLoggedIn == false)
		{
			//wait until we have all the data loaded, before we attempt to get our own performance
			if (CParse.Instance.WorldBestScoresLoaded && CParse.Instance.FriendsBestTimesLoaded || FB.IsLoggedIn == false)
			{
				if (m_HaveWeCheckUserAboveYou == false)
				{
					m_HaveWeCheckUserAboveYou = true;
					CheckUserAboveYourTime();
				}

				// Once per showing, the pack's average time is computed and the button starts
				// bouncing from a reset state.
				if (m_MixedImages == false)
				{
					CParse.Instance.CalculateAveragePackTime(CParse.Instance.PackData.GetPackID());
					m_LetsGoButtonBounce.Reset();
					m_LetsGoButtonBounce.Enabled = true;
					m_MixedImages = true;
				}
			}

			//set the button active
			m_LetsGoButton.Alpha = 1.0f;
			// The button unlocks on the outer condition alone, even before the leaderboards finish
			// loading, by restoring full alpha on both the button and its label.
			m_LetsGoText.SetAlpha(1.0f);
		}

		//change timer for certain clicks
		m_ClickTimer -= Time.deltaTime;
		// Clamping keeps the timer from going below 0 and cuts any larger value down to 1, so
		// starting from 1.0, presses are ignored for about one second of frame time.
		m_ClickTimer = Mathf.Clamp(m_ClickTimer, 0.0f, 1.0f);

		//Input Touch
		if (m_ClickTimer <= 0.0f)
		{
			//delay before allowing clicks
			if (CParse.Instance.hasDataLoaded == true)
			{
				//click time panel area
				if (Util.CheckPrevClickState(ref m_SmallPanel, CGame_Controller._STATE.Pressing))
				{
					ChangeTimeDisplay();
				}

				//Lets go
				if (Util.CheckPrevClickState(ref m_LetsGoButton, CGame_Controller._STATE.Pressing))
				{
					// Alpha >= 1 is the button's enabled test; at the 0.25 set by
					// LoadLeaderboardData, a press does nothing.
					if (m_LetsGoButton.Alpha >= 1.0f)
					{
						bool _ContinueNextStage = true;
						if (_ContinueNextStage)
						{
							// Starting play turns booster clear-down on for the next Show, has
							// CParse mix the pictures before the grid calls
							// LoadPicturesForGrid(25), and starts the slide-off. m_ForceFinish is
							// also set, so FixedUpdate switches to None without waiting for the
							// slide to finish.
							CMetaData.Instance.EnableBoosterSelectionClearDown = true;
							Game.Instance.Main.Grid.DeleteGridImages();
							CParse.Instance.Mix();
							Game.Instance.Main.Grid.LoadPicturesForGrid(25);
							m_PanelGroup.State = CGroup._AnimState.SlidingOff;
							m_ModifyPanel = true;
							m_NewPanel = CGame_Panels._PanelType.None;
							m_ForceFinish = true;
							CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true);
						}
					}
				}

				//Close button
				if (Util.CheckPrevClickState(ref m_CloseButton, CGame_Controller._STATE.Pressing))
				{
					//hack to get the advert back
					Game.Instance.Main.m_Map.m_ForceLabelUpdate = true;
					// Closing shows the map advert and resets the map's variables before the
					// slide-off; with m_NewPanel set to Map, FixedUpdate returns to the map once
					// the slide finishes.
					Game.Instance.Main.m_Map.ShowAdvert();
					Game.Instance.Main.m_Map.ResetVars();
					m_PanelGroup.State = CGroup._AnimState.SlidingOff;
					m_ModifyPanel = true;
					m_NewPanel = CGame_Panels._PanelType.Map;
					CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true);
				}
			}
		}
		// Cancel any way
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape is read every frame without the click timer or the data-loaded check. It goes
			// to the map like the close button, but without the advert and the sound.
			Game.Instance.Main.IgnoreDataLoading = true;
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			m_ModifyPanel = true;
			m_NewPanel = CGame_Panels._PanelType.Map;
		}

		// A press on the booster icon needs a touch whose previous state is Pressing inside the
		// icon, full icon alpha, no booster chosen yet and clear-down enabled; then the panel
		// slides off towards BuyBooster. The 0.2 alpha set by LoadLeaderboardData or by the
		// SequelFacebook panel blocks it.
		if (CGame_Controller.Instance.Touch != null && m_BoosterIcon != null)
		{
			if (m_BoosterIcon.IsClickWithinArea(CGame_Controller.Instance.ConvertedPos))
			{
				if (CGame_Controller.Instance.Touch.m_PrevState == CGame_Controller._STATE.Pressing)
				{
					if (m_BoosterIcon.Alpha >= 1.0f)
					{
						if (Game.Instance.Main.SelectedLevelBooster == CBoosters._Booster.None)
						{
							if (CMetaData.Instance.EnableBoosterSelectionClearDown)
							{
								CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true);
								m_PanelGroup.State = CGroup._AnimState.SlidingOff;
								m_ModifyPanel = true;
								m_NewPanel = CGame_Panels._PanelType.BuyBooster;
							}
						}
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public override void Destroy()
	{
		// The large panel is taken out of the group before its batch is destroyed. Then the
		// booster icon, the text fonts, the panel cover and the rows in the loop are released, and
		// last the group and the assets it still holds.
		base.Destroy();
		m_PanelGroup.Remove(m_LargePanel);
		fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel);

		//destroy the booster icon
		if (m_BoosterIcon != null)
		{
			fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch);
		}

		Util.Destroy(ref m_Title);
		Util.Destroy(ref m_MilestoneText);
		Util.Destroy(ref m_SelectBoostersText);
		Util.Destroy(ref m_LetsGoText);
		Util.Destroy(ref m_FastestFriendsText);
		Util.Destroy(ref m_WorldBestText);
		Util.Destroy(ref m_MonthlyBestText);

		fenrolio.UIQuadBatcher.Instance.Destroy(m_PanelCover.QuadBatch);

		//destroy all the highscores
		for (int i = 0; i < m_WorldsBestName.Length; ++i)
		{
			m_WorldsBestName[i].Destroy();
			m_FastestFriendsName[i].Destroy();
		}

		//destroy the group and all the buttons in it
		m_PanelGroup.DestroyGroupAssets();
		Util.DestroyClass(m_PanelGroup);
	}

	//-------------------------------------------------------------------------
	public void Hide()
	{
		// The large panel is torn down only if it was built; clearing m_PanelMaterial makes
		// FixedUpdate build it again the next time the panel appears.
		if (m_PanelMaterial != null)
		{
			m_PanelGroup.Remove(m_LargePanel);
			m_PanelMaterial = null;
			fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel);
			m_Panel = null;
		}
		// The Select Boosters art is hidden by deactivating its GameObject, while the other
		// elements use Hide.
		m_SelectBoosters.QuadBatch.ObjectPtr.SetActive(false);
		m_CloseButton.Hide();
		m_LetsGoButton.Hide();
		m_Title.Hide();
		m_TextBar.Hide();
		m_SmallStar.Hide();
		m_MilestoneText.Hide();
		m_FaceBackground.Hide();
		m_LetsGoText.Hide();
		m_SmallPanel.Hide();
		m_WorldBestText.Hide();
		m_MonthlyBestText.Hide();

		m_FairyFaceIcon.Hide();
		m_PanelCover.Hide();
		m_Fairy.Hide();
		m_FairySpeechBubble.Hide();
		m_FacebookIcon.Hide();
		m_FacebookLogin.Hide();

		if (m_BoosterIcon != null)
		{
			m_BoosterIcon.Hide();
		}

		// Main or its FaceOverlay may not exist yet, so both are checked before the friend face is
		// hidden.
		if (Game.Instance.Main != null && Game.Instance.Main.FaceOverlay != null)
		{
			Game.Instance.Main.FaceOverlay.Hide();
		}

		HideHighscores();

		// The group is hidden and reset last, after each element has been hidden on its own.
		m_PanelGroup.Hide();
		m_PanelGroup.Reset();
	}

	//-------------------------------------------------------------------------
	public void Show()
	{
		//We need to tell the MapClass that we are no longer showing the ad window
		//as it effect the sound when we enter the pre-game 
		Game.Instance.Main.m_Map.m_AreWeShowingAdvert = false;
		//force all the sliding objects off
		m_PanelGroup.Reset();
		// m_ForceFinish is cleared here and nowhere else, so a Lets Go press from the previous
		// showing does not carry over.
		m_ForceFinish = false;
		m_AppearCounter = 15;
		// With clear-down enabled, any booster chosen before is dropped so the icon can be pressed
		// again; without it, the choice stays and LoadLeaderboardData fades the icon.
		if (CMetaData.Instance.EnableBoosterSelectionClearDown)
		{
			Game.Instance.Main.SelectedLevelBooster = CBoosters._Booster.None;
		}
		//since this resets the list of Puzzles, we need to reload the picture data
		CParse.Instance.LoadPictureData();
		Game.Instance.Main.IgnoreDataLoading = true;

		// Clearing these lets Update redo its once-per-showing setup and stops an old slide-off
		// request from switching the state.
		m_MixedImages = false;
		m_ModifyPanel = false;
		// The group is reset a second time after LoadLeaderboardData, which has shown and hidden
		// many elements and added a new booster icon to the group.
		LoadLeaderboardData();
		m_PanelGroup.Reset();
	}
	//-------------------------------------------------------------------------
	private void LoadLeaderboardData()
	{
		// 213 is the pack ID used when no pack is selected on the map; every request below uses
		// the same ID.
		int _PackID = 213;
		if (Game.Instance.Main.m_Map.SelectedPack != null)
		{
			_PackID = Game.Instance.Main.m_Map.SelectedPack.GetPackID();
		}
		CParse.Instance.LoadWorldBestForPack(_PackID);
		CParse.Instance.LoadFastestTimesForPack(false, _PackID);
		// Performance data is cleared before the local and device-ID loads. The FB-based online
		// load is made only when the player is logged in and NetworkTest exists and reports
		// internet access.
		CParse.Instance.UserData.Performance.Clear();
		CParse.Instance.ClearLevelPerformanceDataChecks();
		//checks for a previous performance and checks the local 
		CParse.Instance.LoadPerformanceDataForUserLocal(_PackID);
		//then it checks the online
		CParse.Instance.LoadPerformanceDataForUserOnlineUsingDeviceID(_PackID);
		if (NetworkTest.Instance != null)
		{
			if (FB.IsLoggedIn && NetworkTest.Instance.DoWeHaveInternetAccess == true)
			{
				CParse.Instance.LoadPerformanceDataForUserOnline(_PackID);
			}
		}
		//set the button non interactive until we've received what the 
		//user did on his previous times.
		m_ClickTimer = 1.0f;
		// The Lets Go control starts grayed out at 0.25 with a one-second click delay; Update or
		// the star checks below bring back full alpha.
		m_LetsGoButton.Alpha = 0.25f;
		m_LetsGoText.SetAlpha(0.25f);

		//show all the pregame panels 
		SelectBoostersText.SetAlpha(1.0f);
		// ModifyBoosterIcon rebuilds m_BoosterIcon for the selected pack; further down it is
		// hidden until the frame counter in FixedUpdate runs out.
		ModifyBoosterIcon();
		m_SelectBoosters.Show();
		m_SelectBoostersText.Show();
		m_CloseButton.Show();
		m_LetsGoButton.Show();
		m_LetsGoText.Show();

		m_SmallPanel.Show();
		m_FairyFaceIcon.Hide();
		m_Title.Show();

		m_TextBar.Show();
		m_SmallStar.Show();
		// m_FaceBackground starts hidden and the small star shown; only a gold-star pack swaps
		// them below.
		m_FaceBackground.Hide();
		m_WorldBestText.Show();
		m_MonthlyBestText.Show();

		m_PanelCover.Hide();
		m_Fairy.Hide();
		m_FairySpeechBubble.Hide();
		m_FacebookIcon.Hide();
		m_FacebookLogin.Hide();

		// The overlay is placed at (395, 432), over m_FaceBackground at (402, 442), and stays
		// hidden until a friend texture is ready.
		if (Game.Instance.Main.FaceOverlay != null)
		{
			Game.Instance.Main.FaceOverlay.Position = new Vector3(395.0f, 432.0f);
			Game.Instance.Main.FaceOverlay.SetSize(new Vector2(244.0f, 244.0f));
			Game.Instance.Main.FaceOverlay.Hide();
		}

		ShowHighscores();

		// The star flags are read for this pack and then made cumulative: silver implies bronze,
		// and gold implies bronze and silver. A pack stored with only gold ends up with all three
		// flags set, and the button unlocks at once.
		Game.Instance.Main.BronzeStarFlag = CParse.Instance.UserData.DoWeHaveBronzePack(_PackID);
		Game.Instance.Main.SilverStarFlag = CParse.Instance.UserData.DoWeHaveSilverPack(_PackID);
		Game.Instance.Main.GoldStarFlag = CParse.Instance.UserData.DoWeHaveGoldPack(_PackID);

		if (Game.Instance.Main.SilverStarFlag == true)
		{
			Game.Instance.Main.BronzeStarFlag = true;
			m_LetsGoButton.Alpha = 1.0f;
			m_LetsGoText.SetAlpha(1.0f);
		}
		if (Game.Instance.Main.GoldStarFlag == true)
		{
			Game.Instance.Main.BronzeStarFlag = true;
			Game.Instance.Main.SilverStarFlag = true;
			m_LetsGoButton.Alpha = 1.0f;
			m_LetsGoText.SetAlpha(1.0f);
		}
		m_LetsGoButtonBounce.Reset();
		m_LetsGoButtonBounce.Enabled = false;

		//we only want to show the star, if its not a gold star, as in Gold star, we want to show the
		//face without the star surrounding it
		if (Game.Instance.Main.GoldStarFlag == true)
		{
			m_SmallStar.Hide();
			m_FaceBackground.Show();
		}

		// The -1 is always overwritten below, because the four branches cover every combination of
		// the flags. Each branch picks the first star not yet held: no bronze gives a purple star,
		// no silver a green one, no gold a pink one, and gold sets 0 with blank milestone text.
		m_LinesNeeded = -1;
		//update logic to show the milestone from the current level
		if (Game.Instance.Main.BronzeStarFlag == false)
		{
			string _LinesNeeded = CLocalizedStrings.Instance.Get("STRING_GET1LINE");
			m_LinesNeeded = CMetaData.Instance.LinesForBronzeStar;
			Util.UpdateQuadWithNewResource(m_SmallStar, "popup/pregame/small_star_purple.png");
			m_MilestoneText.Position = new Vector2(850.0f, 442.0f);
			m_MilestoneText.Text(_LinesNeeded, true);
		}
		else if (Game.Instance.Main.SilverStarFlag == false)
		{
			string _LinesNeeded = CLocalizedStrings.Instance.Get("STRING_GET4LINES");
			m_LinesNeeded = CMetaData.Instance.LinesForSilverStar;
			Util.UpdateQuadWithNewResource(m_SmallStar, "popup/pregame/small_star_green.png");
			m_MilestoneText.Position = new Vector2(850.0f, 442.0f);
			m_MilestoneText.Text(_LinesNeeded, true);
		}
		else if (Game.Instance.Main.GoldStarFlag == false)
		{
			string _LinesNeeded = CLocalizedStrings.Instance.Get("STRING_GET12LINES");
			m_LinesNeeded = CMetaData.Instance.LinesForGoldStar;
			Util.UpdateQuadWithNewResource(m_SmallStar, "popup/pregame/small_star_pink.png");
			m_MilestoneText.Position = new Vector2(850.0f, 442.0f);
			m_MilestoneText.Text(_LinesNeeded, true);
		}
		else if (Game.Instance.Main.GoldStarFlag == true)
		{
			m_LinesNeeded = 0;
			m_MilestoneText.Position = new Vector2(886.0f, 442.0f);
			m_MilestoneText.Text(" ", true);
		}

		//update the title
		if (CParse.Instance.m_CompletePackList.Count > 0 && Game.Instance.Main.m_Map.SelectedPack != null)
		{
			// The title is set only when the complete pack list is non-empty and a pack is
			// selected; otherwise the previous title stays.
			m_Title.Text(Game.Instance.Main.m_Map.SelectedPack.GetCorrectTitleFromLanguage(), true);
		}

		// Lets Update run CheckUserAboveYourTime again for this showing.
		m_HaveWeCheckUserAboveYou = false;
		//hide the booster icon for the first frame
		if (m_BoosterIcon != null)
		{
			m_BoosterIcon.Hide();
		}

		// A booster already chosen while clear-down is off fades the icon to 0.2, which the Alpha
		// >= 1 test in Update treats as not pressable.
		if (Game.Instance.Main.SelectedLevelBooster != CBoosters._Booster.None && CMetaData.Instance.EnableBoosterSelectionClearDown == false)
		{
			m_BoosterIcon.Alpha = 0.2f;
		}

		//This is very hacky, but it was the simpliest solution, is there was so many graphical changes going on at once, instead of
		//having the changes appear naturally at will. Forcing it to appear x frames after, resolved this.
		m_FrameCounter = 5;
		// The average pack time is computed here, and again when the data gate in Update opens.
		CParse.Instance.CalculateAveragePackTime(CParse.Instance.PackData.GetPackID());

		// Cleared so that FixedUpdate fills the rows again once CParse reports the new loads.
		m_UpdatedWorldBestHighscores = false;
		m_UpdatedFriendsHighscores = false;

		//reset highscores
		for (int i = 0; i < 5; ++i)
		{
			// Rows are blanked to a single space rather than the '-' placeholders, so nothing
			// shows in them until DisplayWorldsBest and DisplayMonthlyBest run.
			m_WorldsBestName[i].Name.ZOverride = -310.0f;
			m_WorldsBestName[i].Name.Text(" ");
			m_WorldsBestName[i].Name.ForceUpdate();
			m_WorldsBestName[i].Time.ZOverride = -310.0f;
			m_WorldsBestName[i].Time.Text(" ");
			m_WorldsBestName[i].Time.ForceUpdate();

			m_MonthlyBestName[i].Name.ZOverride = -310.0f;
			m_MonthlyBestName[i].Name.Text(" ");
			m_MonthlyBestName[i].Name.ForceUpdate();
			m_MonthlyBestName[i].Time.ZOverride = -310.0f;
			m_MonthlyBestName[i].Time.Text(" ");
			m_MonthlyBestName[i].Time.ForceUpdate();
		}
	}

	//-------------------------------------------------------------------------
	private void ModifyBoosterIcon()
	{
		// The previous icon is taken out of the group and destroyed so icons do not accumulate when
		// Show is repeated.
		if (m_BoosterIcon != null)
		{
			// The old icon is removed from the group and its batch destroyed before m_BoosterIcon
			// is set to null.
			m_PanelGroup.Remove(m_BoosterIcon);
			fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch);
			m_BoosterIcon = null;
		}

		CPackData _selPack = Game.Instance.Main.m_Map.SelectedPack;
		// With no selected pack the method returns and m_BoosterIcon stays null until a later call
		// made while a pack is selected.
		if (_selPack == null)
		{
			//we have run out of numbers to display.
			return;
		}

		float YOffset = 550.0f;
		// Sizes are multiplied by 0.85, so 252x227 becomes 214.2x192.95 and 284x227 becomes
		// 241.4x192.95.
		float Scale = 0.85f;
		//128 size for the booster icons
		switch ((CBoosters._Booster)_selPack.Booster)
		{
			// Each booster maps to an icon image and size, all centred at (768, 874). Challenge1
			// reuses the choose-it art, and Challenge2 to Challenge5 reuse the autopilot art and
			// size.
			case CBoosters._Booster.None:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(252.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.FreeLine:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeline.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(252.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Freeze:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeze.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Fire:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_fire.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Autopilot:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(284.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.BingoWings:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_bingowings.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Random:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_random.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Challenge1:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Challenge2:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(284.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Challenge3:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(284.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Challenge4:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(284.0f, 227.0f) * Scale);
				break;
			case CBoosters._Booster.Challenge5:
				m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, new Vector3(768.0f, 1424.0f - YOffset), enums._ORIGIN.Center);
				m_BoosterIcon.SetSize(new Vector2(284.0f, 227.0f) * Scale);
				break;
		}

		// The new icon joins the group, so the group's slides, hides and DestroyGroupAssets all
		// include it.
		m_PanelGroup.Add(m_BoosterIcon);
	}
	//-------------------------------------------------------------------------
	private void GetBestPerformanceData()
	{
		//based on Local, WorldsBest & FriendsBest we need to gather the best performance!
		double _BestTime = 99999;
		// Finds the lowest m_Time among the performance entries for the selected pack, starting
		// from 99999; if entries exist but none match this pack, the value stays 99999.
		for (int i = 0; i < CParse.Instance.UserData.Performance.Count; ++i)
		{
			if (CParse.Instance.UserData.Performance[i].PackID == Game.Instance.Main.m_Map.SelectedPack.m_PackID)
			{
				if (CParse.Instance.UserData.Performance[i].m_Time < _BestTime)
				{
					_BestTime = CParse.Instance.UserData.Performance[i].m_Time;
				}
			}
		}


		// Only gold-star players get this text. If any performance is stored it challenges the
		// player's own best; otherwise it uses the pack time from m_LevelTimerOverride. "#.##"
		// drops trailing zeros and the leading zero, so 45.678 shows as 45.68 and 0.5 shows as .5.
		if (CParse.Instance.UserData.Performance.Count > 0 && Game.Instance.Main.GoldStarFlag == true)
		{
			m_MilestoneText.Text(CLocalizedStrings.Instance.Get("STRING_BEAT_YOURSELF") + " " + _BestTime.ToString("#.##") + "s", true);
		}
		if (CParse.Instance.UserData.Performance.Count == 0 && Game.Instance.Main.GoldStarFlag == true)
		{
			m_MilestoneText.Text("Beat The Time of " + CMetaData.Instance.m_LevelTimerOverride.GetPackTime(Game.Instance.Main.m_Map.SelectedPack.m_PackID).ToString("#.##") + "s", true);
		}
	}
	//-------------------------------------------------------------------------
	private void ChangeTimeDisplay()
	{
	}

	//-------------------------------------------------------------------------
	private void DisplayMonthlyBest()
	{
		//set the text to blank incase we do not have any scores
		for (int i = 0; i < 5; ++i)
		{
			//clear out the first 5 list items
			m_MonthlyBestName[i].Name.ZOverride = -310.0f;
			// Every row is reset to the '-' and '---.--' placeholders first, so rows left over
			// after the filter below keep them.
			m_MonthlyBestName[i].Name.Text("-");
			m_MonthlyBestName[i].Name.ForceUpdate();
			m_MonthlyBestName[i].Time.ZOverride = -310.0f;
			m_MonthlyBestName[i].Time.Text("---.--");
			m_MonthlyBestName[i].Time.ForceUpdate();
		}

		// The month comes from the device's local clock and is named with fixed English strings,
		// unlike the localized world header; month 3 gives "March's Records".
		int _Month = System.DateTime.Now.Month;

		string _MonthName = "January";

		if (_Month == 1)
			_MonthName = "January";
		if (_Month == 2)
			_MonthName = "February";
		if (_Month == 3)
			_MonthName = "March";
		if (_Month == 4)
			_MonthName = "April";
		if (_Month == 5)
			_MonthName = "May";
		if (_Month == 6)
			_MonthName = "June";
		if (_Month == 7)
			_MonthName = "July";
		if (_Month == 8)
			_MonthName = "August";
		if (_Month == 9)
			_MonthName = "September";
		if (_Month == 10)
			_MonthName = "October";
		if (_Month == 11)
			_MonthName = "November";
		if (_Month == 12)
			_MonthName = "December";
		m_MonthlyBestText.Text(_MonthName + "'s Records", true);

		int _currentZone = 0;
		string _nameOfPerson = string.Empty;
		bool _isWordTooLong = false;
		int _maxLengthOfName = 0;


		// With no monthly entries the method returns after the header is written, so all five rows
		// keep their placeholders and UpdateMonthlyBest is not called.
		if (CParse.Instance.WorldsMonthlyBest.Count == 0)
		{
			return;
		}
		CParse.Instance.UpdateMonthlyBest();

		for (int i = 0; i < CParse.Instance.WorldsMonthlyBest.Count; ++i)
		{
			//new monthly highscore, then has been no gold star data close to this month
			//some days we will not have this, meaning we have to wait for someoen to get a
			//gold star in a level
			if (CParse.Instance.WorldsMonthlyBest[i].FirstName != null)
			{
				_isWordTooLong = false;
				// Entries without a FirstName are skipped, and so are entries below the gold-star
				// line count. The rest fill rows in list order, with names cut to 16 characters
				// plus '...', and at most five are shown.
				if (CParse.Instance.WorldsMonthlyBest[i].Lines >= CMetaData.Instance.LinesForGoldStar)
				{
					_maxLengthOfName = (CParse.Instance.WorldsMonthlyBest[i].Name.Length);
					if (_maxLengthOfName > 16)
					{
						_maxLengthOfName = 16;
						_isWordTooLong = true;
					}

					_nameOfPerson = CParse.Instance.WorldsMonthlyBest[i].Name.Substring(0, _maxLengthOfName);

					if (_isWordTooLong)
					{
						_nameOfPerson += "...";
					}

					m_MonthlyBestName[_currentZone].Name.Text(_nameOfPerson);
					m_MonthlyBestName[_currentZone].Name.ZOverride = -310.0f;
					m_MonthlyBestName[_currentZone].Name.ForceUpdate();
					m_MonthlyBestName[_currentZone].Time.Text(CParse.Instance.WorldsMonthlyBest[i].Time.ToString("0.00"));
					m_MonthlyBestName[_currentZone].Time.ZOverride = -310.0f;
					m_MonthlyBestName[_currentZone].Time.ForceUpdate();
					_currentZone++;
					if (_currentZone >= 5)
					{
						break;
					}
				}
			}
		}

	}

	//-------------------------------------------------------------------------
	private void DisplayWorldsBest()
	{
		//set the text to blank incase we do not have any scores
		for (int i = 0; i < 5; ++i)
		{
			//clear out the first 5 list items
			m_WorldsBestName[i].Name.ZOverride = -310.0f;
			m_WorldsBestName[i].Name.Text("-");
			m_WorldsBestName[i].Name.ForceUpdate();
			m_WorldsBestName[i].Time.ZOverride = -310.0f;
			m_WorldsBestName[i].Time.Text("---.--");
			m_WorldsBestName[i].Time.ForceUpdate();
		}

		// This header is localized, unlike the monthly one. The filter, the 16-character cut and
		// the five-row cap match DisplayMonthlyBest, but this list has no early return for an
		// empty list and no refresh call before the loop.
		m_WorldBestText.Text(CLocalizedStrings.Instance.Get("STRING_WORLDS_GREATEST"), true);

		int _currentZone = 0;
		string _nameOfPerson = string.Empty;
		bool _isWordTooLong = false;
		int _maxLengthOfName = 0;

		for (int i = 0; i < CParse.Instance.WorldsBest.Count; ++i)
		{
			if (CParse.Instance.WorldsBest[i].FirstName != null)
			{
				_isWordTooLong = false;
				if (CParse.Instance.WorldsBest[i].Lines >= CMetaData.Instance.LinesForGoldStar)
				{
					_maxLengthOfName = (CParse.Instance.WorldsBest[i].Name.Length);
					if (_maxLengthOfName > 16)
					{
						_maxLengthOfName = 16;
						_isWordTooLong = true;
					}

					_nameOfPerson = CParse.Instance.WorldsBest[i].Name.Substring(0, _maxLengthOfName);

					if (_isWordTooLong)
					{
						_nameOfPerson += "...";
					}

					m_WorldsBestName[_currentZone].Name.Text(_nameOfPerson);
					m_WorldsBestName[_currentZone].Name.ZOverride = -310.0f;
					m_WorldsBestName[_currentZone].Name.ForceUpdate();
					m_WorldsBestName[_currentZone].Time.Text(CParse.Instance.WorldsBest[i].Time.ToString("0.00"));
					m_WorldsBestName[_currentZone].Time.ZOverride = -310.0f;
					m_WorldsBestName[_currentZone].Time.ForceUpdate();
					_currentZone++;
					if (_currentZone >= 5)
					{
						break;
					}
				}
			}
		}

	}

	//-------------------------------------------------------------------------
	private void CheckUserAboveYourTime()
	{
		//contains the friend above you, if he exists
		if (FB.IsLoggedIn == false)
		{
			// Without FB login there is no friend target, so the milestone text set elsewhere
			// stays as it is.
			return;
		}

		// Clearing the image flag makes Update apply the face texture again for the new target;
		// the milestone stays hidden until FixedUpdate shows it after the slide.
		m_HaveWeGotTheFriendImage = false;
		m_MilestoneText.Hide();
		Game.Instance.Main.FriendAboveYou = null;
		Game.Instance.Main.UserPreviousPerformance = null;

		// If the player is first in FastestFriends, the player becomes their own target and gets a
		// beat-yourself message.
		if (CParse.Instance.FastestFriends.Count > 0 && CParse.Instance.FastestFriends[0].FaceBookID == FB.UserId)
		{
			Game.Instance.Main.FriendAboveYou = CParse.Instance.FastestFriends[0];
			Game.Instance.Main.UserPreviousPerformance = CParse.Instance.FastestFriends[0];
		}
		else
		{
			for (int i = 0; i < CParse.Instance.FastestFriends.Count; ++i)
			{
				if (CParse.Instance.FastestFriends[i].FaceBookID == FB.UserId)
				{
					if (i > 0)
					{
						// The target is the friend just above, limited to the visible top five. A
						// player at index 2 targets index 1. A player at index 7 targets index 4,
						// the last of the five shown.
						int _max = i;
						if (i > 5)
						{
							_max = 5;
						}
						Game.Instance.Main.FriendAboveYou = CParse.Instance.FastestFriends[_max - 1];
						Game.Instance.Main.UserPreviousPerformance = CParse.Instance.FastestFriends[i];
						break;
					}
				}
			}
		}
		//if we didnt find ourselves, it means we are the worst, so we set it to the last person!
		if (Game.Instance.Main.UserPreviousPerformance == null)
		{
			// If the player is missing from the list, the last listed friend becomes the target;
			// with an empty list there is no target at all.
			if (CParse.Instance.FastestFriends.Count > 0)
			{
				Game.Instance.Main.FriendAboveYou = CParse.Instance.FastestFriends[CParse.Instance.FastestFriends.Count - 1];
			}
			Game.Instance.Main.UserPreviousPerformance = null;
		}


		// Only gold-star players get a friend milestone; for everyone else the text set by
		// LoadLeaderboardData stays.
		if (Game.Instance.Main.FriendAboveYou != null)
		{
			//only show friends to people who have gold stars on the level
			if (Game.Instance.Main.GoldStarFlag == true)
			{
				//wait until we have grabbed the image until we begin, the grid score update
				if (Game.Instance.Main.FriendAboveYou.FaceBookID != FB.UserId)
				{
					//we need to load the image here
					//this is inefficient as the face overlay will load multiple times.
					//but its a simple way of loading in a new texture
					CFacebookMain.Instance.FaceBook.GetSingleFriendImage(Game.Instance.Main.FriendAboveYou.FaceBookID);
					// In STRING_BEAT_FRIEND, [@1] is replaced by the friend's first name plus "'s"
					// and [@2] by their time in "#.##" format, so a time of 42.50 appears as 42.5.
					string _milestone = CLocalizedStrings.Instance.Get("STRING_BEAT_FRIEND");
					_milestone = _milestone.Replace("[@1]", Game.Instance.Main.FriendAboveYou.FirstName + "'s");
					_milestone = _milestone.Replace("[@2]", Game.Instance.Main.FriendAboveYou.Time.ToString("#.##"));
					m_MilestoneText.Text(_milestone, true);
				}
				else
				{
					m_MilestoneText.Text(CLocalizedStrings.Instance.Get("STRING_BEAT_YOURSELF") + " " + Game.Instance.Main.FriendAboveYou.Time.ToString("#.##") + "s", true);
				}

				// The overlay goes into the group hidden; Update shows it once the texture is
				// ready and m_LinesNeeded is 0.
				Game.Instance.Main.FaceOverlay.SetSize(new Vector2(244.0f, 244.0f));
				Game.Instance.Main.FaceOverlay.Hide();
				m_PanelGroup.Add(Game.Instance.Main.FaceOverlay);
			}
		}
		else
		{
			if (Game.Instance.Main.GoldStarFlag == true)
			{
				// With gold but no friend target, the milestone is left blank.
				m_MilestoneText.Text(" ", true);
			}
		}
	}
	//-------------------------------------------------------------------------
	public void ForceLeaderboardReload()
	{
		// Allows at most one forced reload for the life of this object; Update carries it out once
		// friend data is available.
		if (m_HaveWeReloadedLeaderboard == false)
		{
			m_ForceLeaderboardReload = true;
			m_HaveWeReloadedLeaderboard = true;
		}
	}
};
