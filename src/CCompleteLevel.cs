/*
 * A dismissable popup that shows one localized message and a fairy image over a large background
 * panel. Initialise builds the close button, fairy and text once into a CGroup and leaves the
 * group hidden, and outside code then calls Show and Hide. Show loads the background panel and
 * Hide releases it. A close press in Update starts the group sliding off. FixedUpdate waits for
 * that slide to report Finished before asking the game's panel manager to hide the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using fenrolio;

public class CCompleteLevel : CBaseClass
{
	private CGroup		m_PanelGroup	= null;

	private UIQuadObject m_CloseButton	= null;

	private UIQuadObject m_LargePanel	= null;
	private UIQuadObject m_Fairy		= null;

	private CQuadBatch	m_Panel			= null;
	private Material	m_PanelMaterial	= null;

	private CLargeBitmapFont	m_CompleteLevels	= null;
	//--------------------------------------------------------------
	private bool	m_ModifyPanel		= false;
	//--------------------------------------------------------------
	public CCompleteLevel()
	{}
	//--------------------------------------------------------------
	public override void Initialise ()
	{
		base.Initialise ();

		m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());

		m_CloseButton = Util.BuildQuad("popup/pregame/closebutton.png", -407, null, new Vector3(1334,430), enums._ORIGIN.Center);
		m_PanelGroup.Add(m_CloseButton);

		Util.BuildUniqueQuad(ref m_Fairy, Game.Instance.m_FairyIcon, -407, new Vector3(950,1340,0), enums._ORIGIN.Center);
		m_Fairy.GlobalScale = 0.65f;
		m_PanelGroup.Add(m_Fairy);

		m_CompleteLevels = new CLargeBitmapFont();
		m_CompleteLevels.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
		m_CompleteLevels.Colour = new Color(0.678f,0.2666f,0.5647f, 1);
		m_CompleteLevels.SetDetails(CLocalizedStrings.Instance.Get("STRING_COMPLETELEVELS"), new Vector2(768, 700), 1.25f, 1, CLargeBitmapFont._Alignment.CENTER, -105);
		m_CompleteLevels.m_MaxWordWrapWidth = 1000;
		m_CompleteLevels.m_HeightGap = 64;
		m_CompleteLevels.ForceUpdate(true);
		m_PanelGroup.Add(m_CompleteLevels);

		// The group starts hidden and gets one FixedUpdate pass straight away, so it has been
		// updated once before Show is ever called.
		m_PanelGroup.Hide();
		m_PanelGroup.FixedUpdate();
	}
	//--------------------------------------------------------------
	
	public override void Update ()
	{
		base.Update ();
		
		if (Util.CheckPrevClickState(ref m_CloseButton, CGame_Controller._STATE.Pressing))
		{
			// The flag is raised here and consumed in FixedUpdate, so HidePanel runs only after
			// the slide-off animation reports Finished, not on the press itself.
			m_ModifyPanel = true;
			CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
			m_PanelGroup.State = CGroup._AnimState.SlidingOff;
		}
	}
	//--------------------------------------------------------------

	public override void FixedUpdate ()
	{
		Util.FixedUpdateClass(m_PanelGroup);
		
		if (m_ModifyPanel && m_PanelGroup.State == CGroup._AnimState.Finished)
		{
			// Clearing the flag makes this block run once per close press.
			m_ModifyPanel = false;
			m_PanelGroup.State = CGroup._AnimState.StaticOff;
			Game.Instance.GamePanels.HidePanel();
		}
	}

	//--------------------------------------------------------------
	public override void Destroy ()
	{
		base.Destroy ();

		UIQuadBatcher.Instance.Destroy(m_CloseButton.QuadBatch, true);
		Util.Destroy(m_CloseButton);
		Util.Destroy(ref m_CompleteLevels);

		m_PanelGroup.Remove(m_LargePanel);
		m_PanelMaterial = null;

		UIQuadBatcher.Instance.Destroy(m_Panel, true);
		m_Panel = null;

		m_PanelGroup.DestroyGroupAssets();
		Util.DestroyClass(m_PanelGroup);
	}
	
	//--------------------------------------------------------------
	public void Hide()
	{
		// m_PanelMaterial doubles as the flag that the background panel is built. Show creates it
		// only when it is null, and Hide tears it down, so repeated Hide calls do the teardown
		// once.
		if (m_PanelMaterial != null)
		{
			m_PanelGroup.Remove(m_LargePanel);
			m_PanelMaterial = null;
			
			UIQuadBatcher.Instance.Destroy(m_Panel, true);
			m_Panel = null;
			
			// This runs after the batch is destroyed and the material reference dropped, so Unity
			// can unload assets that are no longer referenced until the next Show.
			Resources.UnloadUnusedAssets();
		}

		m_CompleteLevels.Hide();
		m_CloseButton.Hide();
		m_Fairy.Hide();
		m_PanelGroup.Hide();
		m_PanelGroup.Reset();
	}
	//--------------------------------------------------------------
	public void Show()
	{
		// Reset and an immediate FixedUpdate return the group to its start before SlidingOn is
		// set, so each Show replays the slide-in. m_ModifyPanel is cleared so a close left pending
		// from an earlier showing cannot hide this one.
		m_PanelGroup.Reset();
		m_PanelGroup.FixedUpdate();
		m_PanelGroup.State = CGroup._AnimState.SlidingOn;
		m_ModifyPanel		= false;
		
		if (m_PanelMaterial == null)
		{
			m_PanelMaterial = (Material)Resources.Load("materials/BoosterUnlockPanel");

			m_LargePanel = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -101, new Vector3(768, 1024), enums._ORIGIN.Center);
			m_PanelGroup.Add(m_LargePanel);
		}
		
		m_PanelGroup.Show();
		m_CompleteLevels.Show();
		m_CloseButton.Show();
		m_Fairy.Show();
	}
	//--------------------------------------------------------------
}
