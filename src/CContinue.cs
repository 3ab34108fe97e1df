/*
 * An out-of-time popup that takes a life when shown, unless lives are infinite, and offers two
 * buttons. Show deducts and saves a life, refreshes the life counters and fills in how many lines
 * the next star still needs. Its labels and visible parts depend on whether the player has passed
 * the first level and still has lives. Update ignores presses for one second after Show, then
 * records a destination and starts the slide-off. FixedUpdate waits for the slide to finish, hides
 * the popup and routes to the map, a purchase, the pre-game panel or the post-game panel. The
 * background panel is loaded in Show and released in Hide.
 */
using UnityEngine;
using System.Collections.Generic;
using fenrolio;

public class CContinue : CBaseClass
{
	private UIQuadObject m_BrokenHeart			= null;
	private UIQuadObject m_Value				= null;
	private UIQuadObject m_Heart1				= null;

	private UIQuadObject m_LargePanel		= null;

	private UIQuadObject m_Flower1				= null;
	private UIQuadObject m_Flower2				= null;
	private UIQuadObject m_Flower3				= null;

	private CQuadBatch	m_Panel					= null;
	private Material	m_PanelMaterial			= null;

	private UIQuadObject	m_ContinueButton		= null;
	private UIQuadObject	m_GiveUpButton			= null;

	/// <summary>
	/// This is the destination picked in Update and acted on in FixedUpdate once the slide-off
	/// ends. It stays None until a button is pressed.
	/// </summary>
	private CGame_Panels._PanelType	m_NewPanel = CGame_Panels._PanelType.None;

	private	CLargeBitmapFont		m_DescriptionTextLabel1	= null; 
	private	CLargeBitmapFont		m_DescriptionTextLabel2	= null; 
	private	CLargeBitmapFont		m_ContinueText		= null;
	private	CLargeBitmapFont		m_GiveUpText		= null;
	private	CLargeBitmapFont		m_LivesText			= null;

	private	CGroup		m_PanelGroup	= null;

	/// <summary>
	/// Set when a button press starts the slide-off. FixedUpdate reads m_NewPanel only after the
	/// group reports Finished.
	/// </summary>
	private bool		m_ModifyPanel	= false;

	/// <summary>
	/// Seconds left during which button presses are ignored. Show sets it back to 1.
	/// </summary>
	private float		m_ClickTimer	= 1;
	//--------------------------------------------------------------
	public CContinue()
	{
	}
	//--------------------------------------------------------------
	public override void Initialise ()
	{
		base.Initialise ();
		
		m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());

		//--------------------------------------------------------------

		m_BrokenHeart = Util.BuildQuad("popup/continue/heart_small_crack.png", -320, null, new Vector3(492,1550), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_BrokenHeart);

		m_Value = Util.BuildQuad("popup/continue/money.png", -320, null, new Vector3(1260,1000), enums._ORIGIN.Center);
		m_Value.GlobalScale = 0.75f;
		m_PanelGroup.Add(m_Value);

		m_ContinueButton = Util.BuildQuad("popup/continue/buttons_continue.png", -300, null, new Vector3(800,1000), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_ContinueButton);

		m_GiveUpButton = Util.BuildQuad("popup/continue/buttons_giveup.png", -300, null, new Vector3(780,1552), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_GiveUpButton);

		m_DescriptionTextLabel1 = new CLargeBitmapFont();
		m_DescriptionTextLabel1.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
		m_DescriptionTextLabel1.Colour = new Color(0.847f,0.3215f,0.545f, 1);
		m_DescriptionTextLabel1.SetDetails("Out of time.", new Vector2(730, 640), 0.75f, 1, CLargeBitmapFont._Alignment.CENTER, -301);
		m_PanelGroup.Add(m_DescriptionTextLabel1);

		m_DescriptionTextLabel2 = new CLargeBitmapFont();
		m_DescriptionTextLabel2.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
		m_DescriptionTextLabel2.Colour = new Color(0.847f,0.3215f,0.545f, 1);
		m_DescriptionTextLabel2.SetDetails("5 lines needed for goal", new Vector2(730, 740), 0.5f, 1, CLargeBitmapFont._Alignment.CENTER, -102);
		m_PanelGroup.Add(m_DescriptionTextLabel2);

		m_ContinueText = new CLargeBitmapFont();
		m_ContinueText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
		m_ContinueText.Colour = new Color(0.847f,0.3215f,0.545f, 1);
		m_ContinueText.SetDetails(CLocalizedStrings.Instance.Get("STRING_CONTINUE"), new Vector2(730, 1008), 2f, 0, CLargeBitmapFont._Alignment.CENTER, -301);
		m_ContinueText.m_ForceSingleLineWidth = 900;
		m_ContinueText.ForceUpdate(true);
		m_PanelGroup.Add(m_ContinueText);



		m_GiveUpText = new CLargeBitmapFont();
		m_GiveUpText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
		m_GiveUpText.Colour = new Color(0.847f,0.3215f,0.545f, 1);
		m_GiveUpText.SetDetails(CLocalizedStrings.Instance.Get("STRING_GIVE_UP"), new Vector2(780, 1552), 1f, 0, CLargeBitmapFont._Alignment.CENTER, -301);
		m_GiveUpText.m_ForceSingleLineWidth = 430;
		m_GiveUpText.ForceUpdate(true);
		m_PanelGroup.Add(m_GiveUpText);

		m_Heart1 = Util.BuildQuad("popup/continue/heart_large.png", -320, null, new Vector3(768,1294), enums._ORIGIN.Center);
		m_Heart1.GlobalScale = 1.5f;
		m_PanelGroup.Add(m_Heart1);

		m_LivesText = new CLargeBitmapFont();
		m_LivesText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
		m_LivesText.Colour = new Color(1,1,1, 1);
		m_LivesText.SetDetails("0", new Vector2(768, 1282), 1.75f, 0, CLargeBitmapFont._Alignment.CENTER, -321);
		m_PanelGroup.Add(m_LivesText);

		m_Flower1 = Util.BuildQuad(Game.Instance.m_SmallFlower, -321, null, new Vector3(153,581), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_Flower1);
		
		m_Flower2 = Util.BuildQuad(Game.Instance.m_SmallFlower, -321, null, new Vector3(1304,398), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_Flower2);
		
		m_Flower3 = Util.BuildQuad(Game.Instance.m_SmallFlower, -321, null, new Vector3(1374,454), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_Flower3);

		m_PanelGroup.Hide();
		m_PanelGroup.FixedUpdate();
	}
	//--------------------------------------------------------------
	public override void FixedUpdate ()
	{
		Util.FixedUpdateClass(m_PanelGroup);
		
		// Clearing m_ModifyPanel first means the routing below runs once per press, after the
		// popup is already hidden.
		if (m_ModifyPanel && m_PanelGroup.State == CGroup._AnimState.Finished)
		{
			m_ModifyPanel = false;
			m_PanelGroup.State = CGroup._AnimState.StaticOff;
			Game.Instance.GamePanels.HidePanel();

			if (m_NewPanel == CGame_Panels._PanelType.Map)
			{
				// Restores the give-up label, which Show switches to the map label while
				// MaxLevelReached is 1 or less.
				if (CMetaData.Instance.MaxLevelReached > 1)
				{
					m_GiveUpText.Text(CLocalizedStrings.Instance.Get("STRING_GIVE_UP"));

					// With no lives left, the selected pack's title is stored on the local
					// notification manager.
					if (CMetaData.Instance.Lives <= 0)
						CLocalNotificationManager.Instance.m_PackTitle = Game.Instance.Main.m_Map.SelectedPack.GetCorrectTitleFromLanguage();
				}

				// Grid images are deleted before the switch to the map, and the map scroll is then
				// forced to refresh.
				Game.Instance.Main.Grid.DeleteGridImages();
				Game.Instance.Main.SetState(CGame_Panels._PanelType.Map);
				Game.Instance.Main.m_Map.ForceMapScrollUpdate();
			}
			else if (m_NewPanel == CGame_Panels._PanelType.PreGame)
			{
				if (CMetaData.Instance.MaxLevelReached > 1)
				{
					// Past the first level, Continue does not restart the game. It starts a
					// purchase of the second entry in Unibiller's purchasable item list, and no
					// state change happens here.
					Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[1], string.Empty);
				}
				else
				{
					// Before the first level is passed, Continue restarts the game: a reset is
					// enabled and the pre-game panel opens.
					Game.Instance.Main.EnableGameReset = true;
					Game.Instance.Main.SetState(CGame_Panels._PanelType.PreGame);
				}
				
			}

			else if (m_NewPanel == CGame_Panels._PanelType.PostGame)
				Game.Instance.Main.SetState(CGame_Panels._PanelType.PostGame);



		}
	}
	//--------------------------------------------------------------
	public override void Update ()
	{
		base.Update ();

		// This counts down the one second set in Show. The clamp stops the timer at 0 so the guard
		// below ends as soon as it runs out, and it cuts any value above 5 down to 5.
		m_ClickTimer -= Time.deltaTime;
		m_ClickTimer = Mathf.Clamp(m_ClickTimer, 0, 5);
		if (m_ClickTimer > 0)
			return;

		// The two checks are not exclusive. If both register in one frame, the later one wins and
		// the result is the give up button's panel.
		if (Util.CheckPrevClickState(ref m_ContinueButton, CGame_Controller._STATE.Pressing))
		{
			CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
	
			m_ModifyPanel = true;
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			m_NewPanel = CGame_Panels._PanelType.PreGame;
		}

		if (Util.CheckPrevClickState(ref m_GiveUpButton, CGame_Controller._STATE.Pressing))
		{
			CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
			
			m_ModifyPanel = true;
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			// Before the first level is passed the button is labelled map, and goes there.
			m_NewPanel = CMetaData.Instance.MaxLevelReached > 1 ? CGame_Panels._PanelType.PostGame : CGame_Panels._PanelType.Map;
		}
	}
	//--------------------------------------------------------------
	public override void Destroy ()
	{
		base.Destroy ();

		m_PanelGroup.Remove(m_LargePanel);

		Util.Destroy(ref m_DescriptionTextLabel1);
		Util.Destroy(ref m_DescriptionTextLabel2);
		Util.Destroy(ref m_ContinueText);
		Util.Destroy(ref m_GiveUpText);
		Util.Destroy(ref m_LivesText);
		
		UIQuadBatcher.Instance.Destroy(m_ContinueButton.QuadBatch, true);
		UIQuadBatcher.Instance.Destroy(m_GiveUpButton.QuadBatch, true);

		UIQuadBatcher.Instance.Destroy(m_BrokenHeart.QuadBatch, true);
		UIQuadBatcher.Instance.Destroy(m_Value.QuadBatch, true);
		UIQuadBatcher.Instance.Destroy(m_Heart1.QuadBatch, true);

		UIQuadBatcher.Instance.Destroy(m_Flower1.QuadBatch, true);
		UIQuadBatcher.Instance.Destroy(m_Flower2.QuadBatch, true);
		UIQuadBatcher.Instance.Destroy(m_Flower3.QuadBatch, true);

		m_PanelMaterial = null;

		UIQuadBatcher.Instance.Destroy(m_Panel, true);
		m_Panel = null;

		m_PanelGroup.DestroyGroupAssets();
		Util.DestroyClass(m_PanelGroup);
	}

	//--------------------------------------------------------------
	public void Hide()
	{
		// Objects destroyed on hide | good as we build and destory from memory every show.

		if (m_PanelMaterial != null)
		{
			m_PanelGroup.Remove(m_LargePanel);
			m_PanelMaterial = null;

			UIQuadBatcher.Instance.Destroy(m_Panel, true);
			m_Panel = null;

			Resources.UnloadUnusedAssets();
		}

		m_ContinueButton.Hide();
		m_GiveUpButton.Hide();
		m_BrokenHeart.Hide();
		m_DescriptionTextLabel1.Hide();
		m_DescriptionTextLabel2.Hide();
		m_Value.Hide();
		m_Heart1.Hide();
		m_ContinueText.Hide();
		m_GiveUpText.Hide();
		m_LivesText.Hide();
		m_Flower1.Hide();
		m_Flower2.Hide();
		m_Flower3.Hide();
		m_PanelGroup.Hide();
		m_PanelGroup.Reset();
	}
	//--------------------------------------------------------------
	public void Show()
	{
		// The background panel is loaded only when m_PanelMaterial is null, which is after Hide
		// has released it or on the first Show.
		m_PanelGroup.State = CGroup._AnimState.SlidingOn;

		if (m_PanelMaterial == null)
		{
			m_PanelMaterial = (Material)Resources.Load("materials/MaterialPanel");

			m_LargePanel = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -101, new Vector3(768, 1024), enums._ORIGIN.Center);
			m_PanelGroup.Add(m_LargePanel);
		}

		// Read once here to work out how many more lines the next unearned star needs.
		int TotalLines = Game.Instance.Main.Grid.TotalLines;

		m_ContinueButton.Show();
		m_GiveUpButton.Show();
		m_BrokenHeart.Show();
		m_DescriptionTextLabel1.Show();
		m_DescriptionTextLabel2.Show();
		m_Value.Show();
		m_Heart1.Show();
		m_ContinueText.Show();
		m_GiveUpText.Show();
		m_LivesText.Show();
		m_Flower1.Show();
		m_Flower2.Show();
		m_Flower3.Show();

		// A life is spent every time this popup opens. For example, with Lives 3 and InfiniteLives
		// false, 2 remain.
		if (CMetaData.Instance.InfiniteLives == false)
			CMetaData.Instance.Lives--;

		// The clamp keeps the count between 0 and MaxLives+1. Lives already at 0 would become -1
		// and is returned to 0, and with MaxLives 5 the cap is 6.
		CMetaData.Instance.Lives = Mathf.Clamp(CMetaData.Instance.Lives, 0, CMetaData.Instance.MaxLives+1);

		// The new count is written as a string under the key lives and saved at once, so the
		// deduction persists even if play stops here.
		Game.Instance.PlayerPrefsClass.SetValue("lives", CPlayerPrefs._Type.eString,	CMetaData.Instance.Lives.ToString());
		Game.Instance.PlayerPrefsClass.Save();

		// Tells the main game a life has already been taken for this attempt, then refreshes the
		// life counters on both the game screen and the map.
		Game.Instance.Main.DidWeDeductLife = true;

		Game.Instance.Main.UpdateLifeCounter();
		Game.Instance.Main.m_Map.UpdateLifeCounter();

		m_LivesText.Text(CMetaData.Instance.Lives.ToString());
		
		// Only the first unearned star counts, in bronze, silver, gold order. With BronzeStarFlag
		// false, 3 lines made and LinesForBronzeStar 5, the result is 2. If the target is already
		// met, or all three flags are set, it stays 0.
		int TotalLinesUntilGetStar = 0;
		if (Game.Instance.Main.BronzeStarFlag == false)
		{
			if (TotalLines < CMetaData.Instance.LinesForBronzeStar)
				TotalLinesUntilGetStar = CMetaData.Instance.LinesForBronzeStar - TotalLines;
		}
		else if (Game.Instance.Main.SilverStarFlag == false)
		{
			if (TotalLines < CMetaData.Instance.LinesForSilverStar)
				TotalLinesUntilGetStar = CMetaData.Instance.LinesForSilverStar - TotalLines;
		}
		else if (Game.Instance.Main.GoldStarFlag == false)
		{
			if (TotalLines < CMetaData.Instance.LinesForGoldStar)
				TotalLinesUntilGetStar = CMetaData.Instance.LinesForGoldStar - TotalLines;
		}

		// A result of exactly 1 takes the singular branch. After [@1] is filled, the plain word
		// lines is replaced with line, which changes the text only where the localized string
		// contains that exact word.
		if (TotalLinesUntilGetStar == 1)
		{
			m_DescriptionTextLabel1.Text(CLocalizedStrings.Instance.Get("STRING_OUT_OF_TIME"));

			string Temp = CLocalizedStrings.Instance.Get("STRING_MORE_LINES_NEEDED");
			Temp = Temp.Replace("[@1]", TotalLinesUntilGetStar.ToString());
			Temp = Temp.Replace("lines", "line");
			m_DescriptionTextLabel2.Text(Temp);
		}
		
		else
		{
			m_DescriptionTextLabel1.Text(CLocalizedStrings.Instance.Get("STRING_OUT_OF_TIME"));
			
			string Temp = CLocalizedStrings.Instance.Get("STRING_MORE_LINES_NEEDED");
			Temp = Temp.Replace("[@1]", TotalLinesUntilGetStar.ToString());
			m_DescriptionTextLabel2.Text(Temp);
		}

		// With no lives left, the give-up button and broken heart are hidden, so Continue is the
		// only choice.
		if (CMetaData.Instance.Lives >= 1)
		{
			m_GiveUpButton.Show();
			m_BrokenHeart.Show();
		}
		else
		{
			m_GiveUpButton.Hide();
			m_BrokenHeart.Hide();
		}

		// Past the first level the buttons read Continue and Give up and the money icon shows.
		// Otherwise they read Try again and Map, and the broken heart and money icon are hidden,
		// which matches the routing chosen in Update.
		if (CMetaData.Instance.MaxLevelReached > 1)
		{
			m_ContinueText.Text(CLocalizedStrings.Instance.Get("STRING_CONTINUE"));
			m_GiveUpText.Text(CLocalizedStrings.Instance.Get("STRING_GIVE_UP"));

			if (CMetaData.Instance.Lives >= 1)
				m_BrokenHeart.Show();
			m_Value.Show();
		}
		else
		{
			m_ContinueText.Text(CLocalizedStrings.Instance.Get("STRING_TRYAGAIN"));
			m_GiveUpText.Text(CLocalizedStrings.Instance.Get("STRING_MAP"));

			m_BrokenHeart.Hide();
			m_Value.Hide();
		}

		// This overrides the 900 width set in Initialise on every Show, then forces the text to
		// rebuild with it.
		m_ContinueText.m_ForceSingleLineWidth = 650;
		m_ContinueText.ForceUpdate(true);
		
		// Restarts the one-second input guard, so a tap that opened the popup cannot press a
		// button in it.
		m_ClickTimer = 1;
		m_PanelGroup.Show();
		m_PanelGroup.Reset();
	}
	//--------------------------------------------------------------
}
