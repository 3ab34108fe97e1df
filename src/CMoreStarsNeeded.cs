/*
 * One message popup reused for several situations, chosen by SetCorrectText. That method sets the
 * localized message, its position, and which of three optional controls to offer: a Facebook icon,
 * a fairy icon or an invite button. SetCorrectText must run before Show, because Show only reads
 * the flags it leaves behind. Update treats the close button as the other popups do, and
 * FixedUpdate hides the panel once the slide-off finishes. Presses on the optional controls become
 * a Facebook login, a Facebook invite or an external address opened by the system, each only when
 * that control is enabled and internet access is reported. The background panel is built in Show
 * and released in Hide.
 */
using UnityEngine;
using System.Collections.Generic;
using fenrolio;

public class CMoreStarsNeeded : CBaseClass
{
	private UIQuadObject m_CloseButton			= null;
	private UIQuadObject m_LargePanel			= null;
	private UIQuadObject m_FacebookIcon			= null;
	private UIQuadObject m_FairyIcon			= null;
	private UIQuadObject m_InviteButton			= null;

	private CQuadBatch	m_Panel					= null;
	private UnityEngine.Material	m_PanelMaterial			= null;

	private CLargeBitmapFont m_Description1			= null; 
	private CLargeBitmapFont m_InviteText			= null; 

	private CGroup		m_PanelGroup	= null;

	/// <summary>
	/// Chosen by SetCorrectText and read by Show and Update. A control whose flag is false is
	/// hidden, and presses on it are ignored.
	/// </summary>
	private bool		m_ShowFacebookIcon = false;
	private bool		m_ShowFairyIcon = false;
	private bool		m_ShowInviteButton = false;

	private bool		m_ModifyPanel	= false;
	//--------------------------------------------------------------
	public CMoreStarsNeeded()
	{
	}
	//--------------------------------------------------------------
	public override void Initialise ()
	{
		base.Initialise ();
		
		m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());

		m_CloseButton = Util.BuildQuad("popup/pregame/closebutton.png", -407, null, new Vector3(1334,430), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_CloseButton);

		m_FacebookIcon = Util.BuildQuad("popup/large_facebook_icon.png", -407, null, new Vector3(1140,1548), enums._ORIGIN.Center);
		m_FacebookIcon.SetSize(new Vector2(200,200));
		m_PanelGroup.Add(m_FacebookIcon);

		// Reuses the continue popup's give-up button image. m_InviteText is placed at the same
		// point, 768,1450, as its label.
		m_InviteButton = Util.BuildQuad("popup/continue/buttons_giveup.png", -407, null, new Vector3(768,1450), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_InviteButton);

		Util.BuildUniqueQuad(ref m_FairyIcon, Game.Instance.m_FairyIcon, -407, new Vector3(950,1350,0), enums._ORIGIN.Center);
		// The fairy starts hidden and appears only when Show finds m_ShowFairyIcon set.
		m_FairyIcon.Hide();
		m_FairyIcon.GlobalScale = 1.2f;
		m_PanelGroup.Add(m_FairyIcon);
		
		float HeightBetween = 1.25f;

		m_Description1 = new CLargeBitmapFont();
		m_Description1.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
		m_Description1.Colour = new Color(0.847f,0.3215f,0.545f, 1);
		m_Description1.SetDetails("Get 2 stars in", new Vector2(768, 850), HeightBetween, 0, CLargeBitmapFont._Alignment.CENTER, -410);
		m_Description1.m_MaxWordWrapWidth = 1000;
		m_Description1.m_HeightGap = 64f;
		m_PanelGroup.Add(m_Description1);

		m_InviteText = new CLargeBitmapFont();
		m_InviteText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
		m_InviteText.Colour = new Color(0.847f,0.3215f,0.545f, 1);
		m_InviteText.SetDetails(CLocalizedStrings.Instance.Get("STRING_INVITE"), new Vector2(768, 1450), 1, 0, CLargeBitmapFont._Alignment.CENTER, -410);
		m_InviteText.ForceUpdate(true);
		m_PanelGroup.Add(m_InviteText);

		m_PanelGroup.Hide();
		m_PanelGroup.FixedUpdate();
	}
	//--------------------------------------------------------------
	public void SetCorrectText(CGame_Panels._PanelType _panel)
	{
		// All three flags are cleared first, so each call enables only the control its panel type
		// asks for. A panel type not listed below also keeps the previous message text.
		m_ShowFacebookIcon = false;
		m_ShowFairyIcon = false;
		m_ShowInviteButton = false;

		m_FacebookIcon.Hide();
		
		Vector2 Pos = new Vector2(750,850);

		// MissingPackData and MoreStarsNeeded keep the text at y 850 with no extra control. The
		// other four move it up to 600 to leave room for the icon or button below.
		if (_panel == CGame_Panels._PanelType.MissingPackData)
		{
			m_Description1.Text(CLocalizedStrings.Instance.Get("STRING_GO_ONLINE"));
		}
		else if (_panel == CGame_Panels._PanelType.MoreStarsNeeded)
		{
			m_Description1.Text(CLocalizedStrings.Instance.Get("STRING_LOCKED_PACK"));
		}
		else if (_panel == CGame_Panels._PanelType.LoginToFacebook)
		{
			m_Description1.Text(CLocalizedStrings.Instance.Get("STRING_LOGIN_NOW"));
			Pos.y = 600;
			m_ShowFacebookIcon = true;
		}
		else if (_panel == CGame_Panels._PanelType.SequelFacebook)
		{
			m_Description1.Text(CLocalizedStrings.Instance.Get("STRING_SEQUELFACEBOOK"));
			Pos.y = 600;
			m_ShowFacebookIcon = true;
		}
		else if (_panel == CGame_Panels._PanelType.EnjoyingPictureBingo)
		{
			m_Description1.Text(CLocalizedStrings.Instance.Get("STRING_ENJOYINGPICTUREBINGO"));
			Pos.y = 600;
			m_ShowFairyIcon = true;
		}
		else if (_panel == CGame_Panels._PanelType.NeedMoreFriends)
		{
			m_Description1.Text(CLocalizedStrings.Instance.Get("STRING_NEEDMOREFRIENDS"));
			Pos.y = 600;
			m_ShowInviteButton = true;
		}


							

		for (int J = 0; J < 7; ++J)
		{
			if (J == 0)
			{
				// The description is placed at Pos and rebuilt at once, so the new text and
				// position take effect before the panel is shown.
				m_Description1.Position = Pos;
				m_Description1.ForceUpdate(true);
			}
			Pos.y += 150;
		}

		// The group is left hidden and updated, and it becomes visible only when Show is called.
		m_PanelGroup.Hide();
		m_PanelGroup.FixedUpdate();
	}

	//--------------------------------------------------------------
	public override void FixedUpdate ()
	{
		Util.FixedUpdateClass(m_PanelGroup);
		
		// Clearing the flag makes HidePanel run once per close press, after the slide-off reports
		// Finished.
		if (m_ModifyPanel && m_PanelGroup.State == CGroup._AnimState.Finished)
		{
			m_ModifyPanel = false;
			m_PanelGroup.State = CGroup._AnimState.StaticOff;
			Game.Instance.GamePanels.HidePanel();
		}
	}
	//--------------------------------------------------------------
	public override void Update ()
	{
		base.Update ();

		if (Util.CheckPrevClickState(ref m_CloseButton, CGame_Controller._STATE.Pressing))
		{
			m_ModifyPanel = true;
			CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
		}

		// Each optional action needs its control pressed, its flag set and internet access
		// reported. With no NetworkTest instance, nothing happens.
		if (Util.CheckPrevClickState(ref m_FacebookIcon, CGame_Controller._STATE.Pressing) && 
				m_ShowFacebookIcon &&
				NetworkTest.Instance != null && // PC

		    	NetworkTest.Instance.DoWeHaveInternetAccess)
		{
			CFacebookMain.Instance.FaceBook.Login();
		}

		if (Util.CheckPrevClickState(ref m_InviteButton, CGame_Controller._STATE.Pressing) && 
		    	m_ShowInviteButton &&
		    	NetworkTest.Instance != null && // PC
		    	NetworkTest.Instance.DoWeHaveInternetAccess)
		{
			CFacebookMain.Instance.FaceBook.InviteAll();
		}

		if (Util.CheckPrevClickState(ref m_FairyIcon, CGame_Controller._STATE.Pressing) && 
		    	m_ShowFairyIcon &&
		    	NetworkTest.Instance != null && // PC
		    	NetworkTest.Instance.DoWeHaveInternetAccess)
		{
			// Opens a fixed external address through the system.
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.telbetra.picturebingo");
		}

	}
	//--------------------------------------------------------------
	public override void Destroy ()
	{
		base.Destroy ();

		// Only the Facebook icon and invite button batches are destroyed directly here. The rest
		// go through the group's DestroyGroupAssets below.
		UIQuadBatcher.Instance.Destroy(m_FacebookIcon.QuadBatch, true);
		UIQuadBatcher.Instance.Destroy(m_InviteButton.QuadBatch, true);

		m_PanelGroup.Remove(m_LargePanel);

		m_PanelMaterial = null;
		
		UIQuadBatcher.Instance.Destroy(m_Panel, true);
		m_Panel = null;

		Util.Destroy(ref m_InviteText);

		m_PanelGroup.DestroyGroupAssets();
		Util.DestroyClass(m_PanelGroup);
	}

	//--------------------------------------------------------------
	public void Hide()
	{
		// Objects destroyed on hide | good as we build and destory from memory every show.

		if (m_PanelMaterial != null)
		{
			// A null material marks that the background is not built, so this teardown runs at
			// most once between Show calls.
			m_PanelGroup.Remove(m_LargePanel);
			m_PanelMaterial = null;

			UIQuadBatcher.Instance.Destroy(m_Panel, true);
			m_Panel = null;

			Resources.UnloadUnusedAssets();
		}

		m_PanelGroup.Hide();
		m_CloseButton.Hide();
		m_FairyIcon.Hide();
		m_InviteButton.Hide();
		m_InviteText.Hide();
	}
	//--------------------------------------------------------------
	public void Show()
	{
		// The background panel is rebuilt only if Hide released it or this is the first Show.
		m_PanelGroup.State = CGroup._AnimState.SlidingOn;

		if (m_PanelMaterial == null)
		{
			m_PanelMaterial = (Material)Resources.Load("materials/MaterialPanel");
			m_LargePanel = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -401, new Vector3(768, 1024), enums._ORIGIN.Center);
			m_PanelGroup.Add(m_LargePanel);
		}

		// The group is reset and shown before the optional controls are set, so each control ends
		// up visible only if SetCorrectText enabled it.
		m_PanelGroup.Reset();
		m_PanelGroup.Show();
		m_CloseButton.Show();

		if (m_ShowFacebookIcon)
			m_FacebookIcon.Show();
		else
			m_FacebookIcon.Hide();

		if (m_ShowFairyIcon)
			m_FairyIcon.Show();
		else
			m_FairyIcon.Hide();

		if (m_ShowInviteButton)
		{
			m_InviteButton.Show();
			m_InviteText.Show();
		}
		else
		{
			m_InviteButton.Hide();
			m_InviteText.Hide();
		}
	}
	//--------------------------------------------------------------
}
