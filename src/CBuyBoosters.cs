/// <summary>
/// Shows a pop-up that offers the booster attached to the selected map pack. A tap on it leads to a
/// free booster unlock or a store purchase. When the pack level is at least 10 and the saved
/// "ratethisapp" value is "1", it shows a rate-the-app prompt instead, which grants a free booster.
/// Initialise builds every quad and text object once into a hidden CGroup, Show loads the large
/// background, rebuilds the booster icon and sets the price text, and Hide frees the background
/// again. Update only records which button was pressed and starts the group's slide-off, and
/// FixedUpdate acts on that choice once the group reports Finished; m_ModifyPanel and m_NewPanel
/// carry the choice between the two.
/// </summary>
public class CBuyBoosters : CBaseClass
{	
	private UIQuadObject m_Scroll;
	private UIQuadObject m_PricePanel;
	private UIQuadObject m_Flowers;
	private UIQuadObject m_BoosterIcon;
	private UIQuadObject m_CloseButton;
	private UIQuadObject m_LargePanel;
	private CLargeBitmapFont m_Price;
	private CLargeBitmapFont m_BoosterName;
	private CLargeBitmapFont m_BoosterDescription;
	
	/// <summary>
	/// Batch owning the large background quad; Show creates it, and Hide or Destroy frees it
	/// together with m_PanelMaterial.
	/// </summary>
	private fenrolio.CQuadBatch	m_Panel			= null;	
	/// <summary>
	/// Doubles as the flag for whether the background exists: Show builds it only while this is
	/// null, and Hide frees it only while it is non-null.
	/// </summary>
	private UnityEngine.Material m_PanelMaterial = null;
	
	/// <summary>
	/// Target chosen by the last button press; FixedUpdate reads it only after the slide-off
	/// animation has finished.
	/// </summary>
	private CGame_Panels._PanelType m_NewPanel = CGame_Panels._PanelType.None;
	
	private int m_FrameCounter = 0; // Needed to allow for the bitmap font text to update whilst it 'is' faded out else it will show the last thing it was drawing.
	
	/// <summary>
	/// Set by a button press in Update and cleared by FixedUpdate once the group has finished
	/// sliding off, or by Show; while it is true, FixedUpdate keeps polling the group state.
	/// </summary>
	private bool m_ModifyPanel 		= false;
	/// <summary>
	/// True while the price panel shows the rate-app text instead of a price; the next buy tap then
	/// opens the store page and grants a free booster.
	/// </summary>
	private bool m_RatingApp		= false;
	private CGroup m_PanelGroup;
	
    public override void Initialise()
	{
		base.Initialise();
		
		// Every quad and text object is added to this group, so they hide, show, animate and get
		// destroyed together.
		m_PanelGroup			= (CGroup)Util.InitialiseClass(new CGroup());
		
		//// Load Popup Background
		m_Scroll = Util.BuildQuad("popup/buyboosters/scroll.png", -300.0f, null, new UnityEngine.Vector3(768, 1214), enums._ORIGIN.Center );
		m_PanelGroup.Add(m_Scroll);
		
		m_PricePanel = Util.BuildQuad("popup/buyboosters/ui_price_panel.png", -300.0f, null, new UnityEngine.Vector3(768, 1490), enums._ORIGIN.Center );
		m_PanelGroup.Add(m_PricePanel);
		
		m_Flowers = Util.BuildQuad("popup/buyboosters/flowers.png", -301.0f, null, new UnityEngine.Vector3(1156, 1650), enums._ORIGIN.Center );
		m_PanelGroup.Add(m_Flowers);
				
		
		//// Load Buttons
		m_CloseButton = Util.BuildQuad ("popup/pregame/closebutton.png", -300.0f, null, new UnityEngine.Vector3(1329,437), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_CloseButton);
				
		
		//// Load Text
		m_Price = new CLargeBitmapFont();
		m_Price.Reference( CFontManager.Instance.Find("128BerlinSansFB"), false );
		m_Price.Colour 	= new UnityEngine.Color(1.000f, 1.000f, 1.000f, 1.0f);
		// Placed at the same point as the price panel so the text sits on it; Show overwrites this
		// initial text every time it runs.
		m_Price.SetDetails( "£0.79", new UnityEngine.Vector2(768, 1490), 1.25f, 1.00f, CLargeBitmapFont._Alignment.CENTER, -301.0f );
		m_PanelGroup.Add(m_Price);

		m_BoosterName = new CLargeBitmapFont();
		m_BoosterName.Reference( CFontManager.Instance.Find("72TartineBlack"), false );
		m_BoosterName.Colour 	= new UnityEngine.Color(1.000f, 1.000f, 1.000f, 1.0f);
		m_BoosterName.SetDetails( "Booster Name", new UnityEngine.Vector2(750, 560), 1.30f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -301.0f );
		m_PanelGroup.Add(m_BoosterName);
		
		m_BoosterDescription = new CLargeBitmapFont();
		m_BoosterDescription.Reference( CFontManager.Instance.Find("128BerlinSansFB"), false );
		m_BoosterDescription.Colour 	= new UnityEngine.Color(0.000f, 0.000f, 0.000f, 1.0f);
		m_BoosterDescription.SetDetails( "Booster Description", new UnityEngine.Vector2(754, 1130), 0.4f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -301.0f );
		// The description wraps at a width of 550 with a line gap of 28, so long localized text
		// flows onto several lines.
		m_BoosterDescription.m_MaxWordWrapWidth = 550.0f;
		m_BoosterDescription.m_HeightGap = 28.0f;
		m_PanelGroup.Add(m_BoosterDescription);
		
		// Everything starts hidden; nothing is visible until Show is called.
		m_PanelGroup.Hide();
		
		m_PanelGroup.FixedUpdate();
    }
	
    public override void FixedUpdate()
    {
		// Counts down the five ticks set by ModifyBoosterIcon and then shows the icon: 5, 4, 3, 2,
		// 1, 0 shows it, and the extra decrement leaves -1, so the > 0 test stays false and the
		// icon is not shown again until the next rebuild.
		if( m_FrameCounter > 0)
		{
			m_FrameCounter--;
			if( m_FrameCounter == 0)
			{
				m_BoosterIcon.Show();
				m_FrameCounter--;
			}
		}
		
		if( m_ModifyPanel == true )
		{
			// Acts only once the slide-off animation has completed, so the panel change happens
			// after the pop-up has left the screen.
			if( m_PanelGroup.State == CGroup._AnimState.Finished )
			{
				m_ModifyPanel = false;
				// Setting StaticOff together with clearing m_ModifyPanel makes this block run once
				// per press.
				m_PanelGroup.State = CGroup._AnimState.StaticOff;
				Game.Instance.GamePanels.HidePanel();
				
				if( m_NewPanel == CGame_Panels._PanelType.PreGame)
				{
					Game.Instance.Main.SetState( CGame_Panels._PanelType.PreGame );
				}
				else if( m_NewPanel == CGame_Panels._PanelType.BoosterUnlock )
				{
					// If the network tester does not exist, nothing further happens here: the
					// panel is already hidden and no unlock or purchase starts.
					if( NetworkTest.Instance != null )
					{
						if( NetworkTest.Instance.DoWeHaveInternetAccess )
						{
							// Initialise Purchase
							Util.Log(this, "[BUYBOOSTER] Start Purchase Initialization" );
							// A free booster, set by the rate-app path in Update, skips the store
							// and goes straight to the unlock state, with the selected pack's
							// booster as the level booster.
							if( CMetaData.Instance.FreeBooster )
							{
								Util.Log(this, "[BUYBOOSTER] We are using a free booster" );
								CMetaData.Instance.EnableBoosterSelectionClearDown = false;
								Game.Instance.Main.SetState( CGame_Panels._PanelType.BoosterUnlock );
								Game.Instance.GamePanels.ShowPanel( CGame_Panels._PanelType.BoosterUnlock );
								Game.Instance.Main.SelectedLevelBooster = (CBoosters._Booster)Game.Instance.Main.m_Map.SelectedPack.Booster; // Get the current booster
							}
							else
							{
							Util.Log(this, "[BUYBOOSTER] Purchase Booster" );
							// The booster is disabled before the purchase starts; the switch maps
							// each listed booster type to a fixed slot of
							// Unibiller.AllPurchasableItems, from 2 to 8, and a type not listed
							// starts no purchase.
							Game.Instance.DisableBooster();
							switch( (CBoosters._Booster)Game.Instance.Main.m_Map.SelectedPack.Booster  )
							{
							case CBoosters._Booster.ChooseItOrLooseIt:
								Util.Log(this, "Start Purchase Initialization: ChooseItOrLooseIt" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[2], string.Empty);
								break;
							case CBoosters._Booster.FreeLine:
								Util.Log(this, "Start Purchase Initialization: FreeLine" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[3], string.Empty);
								break;
							case CBoosters._Booster.RingOfFire:
								Util.Log(this, "Start Purchase Initialization: RingOfFire" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[4], string.Empty);
								break;
							case CBoosters._Booster.Freeze:
								Util.Log(this, "Start Purchase Initialization: Freeze" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[5], string.Empty);
								break;
							case CBoosters._Booster.AutoPilot:
								Util.Log(this, "Start Purchase Initialization: AutoPilot" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[6], string.Empty);
								break;
							case CBoosters._Booster.BingoWings:
								Util.Log(this, "Start Purchase Initialization: BingoWings" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[7], string.Empty);
								break;
							case CBoosters._Booster.RandomPic:
								Util.Log(this, "Start Purchase Initialization: RandomPic" );
			                    Unibiller.initiatePurchase(Unibiller.AllPurchasableItems[8], string.Empty);
								break;
							}
							}
						}
						else
						{
							Util.Log(this, "No internet connection so we cannot buy anything!" );
						}
					}						
				}
			}
			
		}

		// The group is updated every tick whatever happened above, so its animation keeps running
		// while the branches above wait for Finished.
		Util.FixedUpdateClass( m_PanelGroup );
	}
	
    public override void Update()
	{
		base.Update();
				
		// Close only starts the slide-off and records PreGame as the target; FixedUpdate performs
		// the switch once the animation finishes.
		if( Util.CheckPrevClickState( ref m_CloseButton, CGame_Controller._STATE.Pressing ) )
		{
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
			m_ModifyPanel = true;
			m_NewPanel = CGame_Panels._PanelType.PreGame;
			CAudioManager.Instance.Add("audio/ingame/ButtonPress",false,true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);		
		}
	
		
		// Tapping either the icon or the price panel counts as buying; without internet access the
		// tap is ignored and the pop-up stays open.
		if( Util.CheckPrevClickState( ref m_BoosterIcon, CGame_Controller._STATE.Pressing ) ||
			Util.CheckPrevClickState( ref m_PricePanel, CGame_Controller._STATE.Pressing ) )
		{
			if( (NetworkTest.Instance != null) && (NetworkTest.Instance.DoWeHaveInternetAccess==true) )
			{
				m_PanelGroup.State = CGroup._AnimState.SlidingOff;
				// In rate-app mode the preference is set to "0" and saved at once, so Show stops
				// offering it while it stays "0". FreeBooster is set before FixedUpdate reaches
				// the BoosterUnlock branch, so that branch takes the free path instead of a
				// purchase.
				if( m_RatingApp )
				{
					Game.Instance.PlayerPrefsClass.SetKeyValue("ratethisapp","0");
					Game.Instance.PlayerPrefsClass.SaveOverride();
					CMetaData.Instance.FreeBooster = true;
					
					// Hide all the screens and open the web browser to get them to rate or comment or whatever.
					if( (NetworkTest.Instance != null) && (NetworkTest.Instance.DoWeHaveInternetAccess==true) )
					{
						UnityEngine.Application.OpenURL("https://play.google.com/store/apps/details?id=com.telbetra.picturebingo");
					}
					m_RatingApp = false;
				}
				m_ModifyPanel = true;
				m_NewPanel = CGame_Panels._PanelType.BoosterUnlock;
				CAudioManager.Instance.Add("audio/ingame/ButtonPress",false,true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);		
			}
		}
		
	}
	
    public override void Destroy()
	{
		base.Destroy();
			
		// Frees the background the same way Hide does, then the text objects and each quad's
		// batch.
		m_PanelGroup.Remove(m_LargePanel);
		m_PanelMaterial = null;
		fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
		m_Panel = null;
			
		Util.Destroy	(ref m_Price);
		Util.Destroy	(ref m_BoosterName);
		Util.Destroy	(ref m_BoosterDescription);

		
		fenrolio.UIQuadBatcher.Instance.Destroy(m_Scroll.QuadBatch, true);
		fenrolio.UIQuadBatcher.Instance.Destroy(m_PricePanel.QuadBatch, true);
		fenrolio.UIQuadBatcher.Instance.Destroy(m_Flowers.QuadBatch, true);
		fenrolio.UIQuadBatcher.Instance.Destroy(m_CloseButton.QuadBatch, true);
		
		// The booster icon is checked for null because it exists only after ModifyBoosterIcon has
		// built one.
		if( m_BoosterIcon != null )
		{
			fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
		}
		
		// Group assets are destroyed after the individual batches, and the group itself is
		// released last.
		m_PanelGroup.DestroyGroupAssets();
		Util.DestroyClass( m_PanelGroup );
	}
	
	
    public void Hide()
	{
		// The large background is freed on every hide and rebuilt by Show; UnloadUnusedAssets lets
		// Unity release the now-unreferenced material assets while the pop-up is closed.
		if( m_PanelMaterial != null )
		{
			m_PanelGroup.Remove(m_LargePanel);
			m_PanelMaterial = null;
			fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
			m_Panel = null;
			UnityEngine.Resources.UnloadUnusedAssets();
		}
			
		if( m_BoosterIcon != null )
		{
			m_BoosterIcon.Hide();
		}
		 
	    m_CloseButton.Hide();
		
		m_Scroll.Hide();
		m_PricePanel.Hide();
		m_BoosterDescription.Hide();
		m_Flowers.Hide();
		m_Price.Hide();
		m_BoosterName.Hide();
		
		m_PanelGroup.Hide();
		m_PanelGroup.Reset();
	}

    public void Show()
	{
		// m_ModifyPanel is cleared so a choice left over from an earlier showing cannot trigger a
		// panel switch.
		m_PanelGroup.Reset();	
		m_ModifyPanel = false;
		
		// The background is built only if Hide freed it; repeated Show calls without a Hide reuse
		// the existing one.
		if( m_PanelMaterial == null )
		{
			m_PanelMaterial = (UnityEngine.Material)UnityEngine.Resources.Load("materials/BuyBoostersPanel");			
			m_LargePanel = Util.BuildUniqueQuad( m_PanelMaterial, ref m_Panel, -101, new UnityEngine.Vector3(768, 1024), enums._ORIGIN.Center);
			m_PanelGroup.Add(m_LargePanel);
		}

		// Rebuilds the icon and texts for the currently selected pack before the rest is shown;
		// the icon itself stays hidden for a few ticks.
		ModifyBoosterIcon();
		

		m_CloseButton.Show();
		m_Scroll.Show();
		m_PricePanel.Show();
		m_Flowers.Show();
		m_Price.Show();
		m_BoosterName.Show();
		m_BoosterDescription.Show();
		
		m_PanelGroup.Show();
		m_PanelGroup.Reset();

		bool b_ShowRateApp = false;
		
		// Rate-app mode needs the pack's calculated level to be at least 10 and the saved
		// "ratethisapp" value to be exactly "1". For example, level 12 with "1" shows the prompt,
		// while level 9 or a value of "0" shows the price.
		if( Game.Instance.Main.m_Map.SelectedPack.CalculatedLevel >= 10 )
		{
			b_ShowRateApp = true;
		}
		
		string _refRateThisApp = Game.Instance.PlayerPrefsClass.GetKeyValue("ratethisapp");
		
		if( (_refRateThisApp == "1") && (b_ShowRateApp==true) )
		{
			m_RatingApp = true;
			// The price panel is widened from 565 to 980 and the text scaled from 1.25 down to 0.6
			// to fit the longer localized message; the else branch restores both, since the same
			// objects are reused on every showing.
			m_PricePanel.SetSize(new UnityEngine.Vector2(980,222));
			m_Price.Scale = 0.6f;
			m_Price.Text( CLocalizedStrings.Instance.Get("STRING_RATEAPP"), true);
		}
		else
		{
			m_PricePanel.SetSize(new UnityEngine.Vector2(565,222));
			m_Price.Scale = 1.25f;
			
			// A FreeBooster flag set by an earlier rate-app tap shows "Free" instead of the price.
			if( CMetaData.Instance.FreeBooster == true )
			{
				m_Price.Text( "Free", true);
			}
			else
			{
				m_Price.Text( "£0.79", true);	
			}
		}
	}

	
	/// <summary>
	/// Replaces the booster icon and the name and description texts with those of the selected
	/// pack's booster; the old icon is removed from the group and its batch destroyed first, so a
	/// rebuild does not leave the previous quad behind.
	/// </summary>
	private void ModifyBoosterIcon()
	{
		if( m_BoosterIcon != null )
		{
			m_PanelGroup.Remove(m_BoosterIcon);
			fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
			m_BoosterIcon = null;	
		}
		
		string txtTitle 	= " ";
		string txtDetails	= " ";
		float Size			= 1.30f;
		UnityEngine.Vector2 pos		= new UnityEngine.Vector3(772,846);
		
		CPackData pack = Game.Instance.Main.m_Map.SelectedPack;
		
		// With no selected pack it returns early, leaving the old icon removed and the texts
		// unchanged.
		if( pack == null )
		{
			return;
		}
		
		// The numeric booster value selects the icon, its base size and the localized string keys;
		// case 7 reuses the art and strings of case 0, and cases 8 to 11 reuse those of case 4.
		// Sizes are scaled by 1.3, so 252 x 227 becomes 327.6 x 295.1.
		switch( pack.Booster )
		{
		case 0: //CChooseItOrLooseIt
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(252,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_7");;
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_7");;
			break;
		case 1: //CFreeLine
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeline.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(252,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_1");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_1");
			break;
		case 2: //CFreeze
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeze.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(229,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_2");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_2");
			break;
		case 3: //CFire
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_fire.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(229,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_3");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_3");
			break;
		case 4: //CAutoPilot
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(284,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_4");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_4");
			break;
		case 5: //CBingoWings
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_bingowings.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(229,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_5");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_5");
			break;
		case 6: //CRandomPicture
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_random.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(229,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_6");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_6");
			break;
		case 7: //CChooseItOrLooseIt_Premium
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(229,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_7");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_7");
			break;
		case 8: //CAutoPilot_Premium
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(284,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_4");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_4");
			break;
		case 9: //CAutoPilot_BeatTimer
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(284,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_4");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_4");
			break;
			case 10: //CAutoPilot_Premium_BeatTimer
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(284,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_4");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_4");
			break;
		case 11: //CAutoPilot_Premium_BeatBonus
			m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305.0f, null, pos, enums._ORIGIN.Center );
			m_BoosterIcon.SetSize(new UnityEngine.Vector2(284,227) * Size);
			txtTitle 	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_TITLE_4");
			txtDetails	= CLocalizedStrings.Instance.Get("STRING_BOOSTER_DESC_4");
			break;
		}
		
		// The texts are set now while the icon is hidden, and m_FrameCounter is set to 5 so
		// FixedUpdate shows the icon five ticks later, after the new text has been drawn.
		m_BoosterName.Text( txtTitle, true);
		m_BoosterDescription.Text( txtDetails, true);
		m_BoosterIcon.Hide();
		m_FrameCounter = 5;
		m_PanelGroup.Add(m_BoosterIcon);
	}
}
