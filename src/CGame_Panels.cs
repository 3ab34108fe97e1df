/*
 * Owns every popup panel object and, through m_CurrentPanel, picks which one is shown, updated and
 * hidden. ShowPanel records the requested type and raises m_ModifyPanel; the next FixedUpdate
 * calls Show on the matching panel and clears the flag. After that, FixedUpdate and Update forward
 * only to the current panel. Five message types share one panel, and ShowPanel chooses its text.
 * HidePanel hides the current panel and reopens PreviousPanel if one is set, while Update keeps a
 * full-screen transparency quad behind any visible panel.
 */
using UnityEngine;
using fenrolio; // Required.

public class CGame_Panels : fenrolio.CBaseClass
{
	/// <summary>
	/// PreGame is 0 and the rest count up from it, so None is 5; the panel fields start at None
	/// explicitly.
	/// </summary>
	public enum _PanelType
	{
		PreGame = 0,
		PostGame,
		Continue,
		BuyBooster,
		BoosterUnlock, 
		None,
		Map, 
		BuyLifes,
		MoreStarsNeeded,
		MissingPackData,
		LoginToFacebook,
		Update,
		CompletePreviousLevels,
		SequelFacebook, 
		EnjoyingPictureBingo,
		NeedMoreFriends,
		iOSPreGamePanel,
	};
	private _PanelType m_CurrentPanel = _PanelType.None;
	/// <summary>
	/// Setting this directly skips m_ModifyPanel, so no Show call follows.
	/// </summary>
	public _PanelType CurrentPanel { get { return m_CurrentPanel; } set { m_CurrentPanel = value; } }
	private _PanelType m_PreviousPanel = _PanelType.None;
	public _PanelType PreviousPanel { get { return m_PreviousPanel; } set { m_PreviousPanel = value; } }

	/// <summary>
	/// True for any type but None, including Map and iOSPreGamePanel, which no switch here shows.
	/// </summary>
	public bool isPanelVisible { get { if (m_CurrentPanel != _PanelType.None) { return true; } return false; } }
	/// <summary>
	/// Defers the Show call from ShowPanel or HidePanel to the next FixedUpdate.
	/// </summary>
	bool m_ModifyPanel = false;
	CBuyLife m_BuyLife;
	CMoreStarsNeeded m_MoreStarsNeeded;
	CPreGame m_PreGamePanel;
	public CPreGame PreGame { get { return m_PreGamePanel; } }

	CPostGame m_PostGamePanel;
	public CPostGame PostGamePanel { get { return m_PostGamePanel; } }

	CBuyBoosters m_BuyBoosterPanel;
	CBoosterUnlock m_BoosterUnlockPanel;
	CContinue m_ContinuePanel;

	CCompleteLevel m_CompleteLevel;

	CUpdate m_UpdatePanel;
	public CUpdate UpdatePanel { get { return m_UpdatePanel; } }

	CAudioManager.CSound m_AmbientSnd;
	public CAudioManager.CSound AmbientSnd { get { return m_AmbientSnd; } }
	UIQuadObject m_Transparent;
	/// <summary>
	/// Creates each panel object once, loads the ambient sound, and builds the transparency quad at
	/// the designed width and 3150 tall, hidden.
	/// </summary>
	public override void Initialise ()
	{
		m_BuyLife = (CBuyLife)Util.InitialiseClass(new CBuyLife());
		m_MoreStarsNeeded = (CMoreStarsNeeded)Util.InitialiseClass(new CMoreStarsNeeded());

		m_PreGamePanel = (CPreGame)Util.InitialiseClass(new CPreGame());

		m_BuyBoosterPanel = (CBuyBoosters)Util.InitialiseClass(new CBuyBoosters());
		m_BoosterUnlockPanel = (CBoosterUnlock)Util.InitialiseClass(new CBoosterUnlock());
		m_PostGamePanel = (CPostGame)Util.InitialiseClass(new CPostGame());
		m_ContinuePanel = (CContinue)Util.InitialiseClass(new CContinue());

		m_UpdatePanel = (CUpdate)Util.InitialiseClass(new CUpdate());

		m_CompleteLevel = (CCompleteLevel)Util.InitialiseClass(new CCompleteLevel());

		m_AmbientSnd = CAudioManager.Instance.Add("audio/ingame/Ambience", true, false, 1.0F, CAudioManager._AudioType.Music, CAudioManager._TimesLoaded.OnlyOnce);
		m_Transparent = Util.BuildQuad("popup/pregame/transparency.png", -100, null, new Vector3(768.0F, 1024.0F),
		                               enums._ORIGIN.Center);
		m_Transparent.SetSize(new Vector2(Game.Instance.m_fDesignedWidth, 3150));
		m_Transparent.ContractUV(0.02F);
		m_Transparent.Hide();
	}
	public override void FixedUpdate ()
	{
		base.FixedUpdate ();

		if (m_ModifyPanel) 
		{
			// SequelFacebook reuses the pre-game panel. MoreStarsNeeded, MissingPackData,
			// LoginToFacebook, EnjoyingPictureBingo and NeedMoreFriends all show the shared
			// message panel.
			switch(m_CurrentPanel)
			{
			case _PanelType.PreGame:
			case _PanelType.SequelFacebook:
				m_PreGamePanel.Show();
				break;
			case _PanelType.PostGame:
				
				m_PostGamePanel.Show();				
				break;
			case _PanelType.BuyLifes:
				m_BuyLife.Show();
				break;
			case _PanelType.Update:
				m_UpdatePanel.Show();
				break;
			case _PanelType.MoreStarsNeeded:
			case _PanelType.MissingPackData:
			case _PanelType.LoginToFacebook:
			case _PanelType.EnjoyingPictureBingo:
			case _PanelType.NeedMoreFriends:
				m_MoreStarsNeeded.Show();
				break;
			case _PanelType.BuyBooster:
				m_BuyBoosterPanel.Show();
				break;
			case _PanelType.BoosterUnlock:
				m_BoosterUnlockPanel.Show();
				break;
			case _PanelType.Continue:
				m_ContinuePanel.Show();
				break;
			case _PanelType.CompletePreviousLevels:
				m_CompleteLevel.Show();
				break;
			}
			
			m_ModifyPanel = false;
		}
		
		switch(m_CurrentPanel)
		{
		case _PanelType.PreGame:
		case _PanelType.SequelFacebook:
			Util.FixedUpdateClass(m_PreGamePanel);
			break;
		case _PanelType.PostGame:
			
			Util.FixedUpdateClass(m_PostGamePanel);
			break;
		case _PanelType.BuyLifes:
			Util.FixedUpdateClass(m_BuyLife);
			break;
		case _PanelType.Update:
			Util.FixedUpdateClass(m_UpdatePanel);
			break;
		case _PanelType.MoreStarsNeeded:
		case _PanelType.MissingPackData:
		case _PanelType.LoginToFacebook:
		case _PanelType.EnjoyingPictureBingo:
		case _PanelType.NeedMoreFriends:
			Util.FixedUpdateClass(m_MoreStarsNeeded);
			break;
		case _PanelType.BuyBooster:
			Util.FixedUpdateClass(m_BuyBoosterPanel);
			break;
		case _PanelType.BoosterUnlock:
			Util.FixedUpdateClass(m_BoosterUnlockPanel);
			break;
		case _PanelType.Continue:
			Util.FixedUpdateClass(m_ContinuePanel);
			break;
		case _PanelType.CompletePreviousLevels:
			Util.FixedUpdateClass(m_CompleteLevel);
			break;
		}


		// reload the leaderboard if we just logged in so that we have list of friends entered.
		if (m_CurrentPanel == _PanelType.SequelFacebook && FB.IsLoggedIn)
		{
			m_PreGamePanel.ForceLeaderboardReload();
		}
	}

	public override void Update ()
	{
		base.Update ();

		if(isPanelVisible)
		{
			m_Transparent.Show();
			// Each Update with a visible panel sets the counter back to 5. Once no panel is
			// visible it counts 4, 3, 2, 1, 0 and hides the quad on the fifth Update, then stays
			// at 0.
			m_HidePanelCounter = 5;
		}
		else
		{
			m_HidePanelCounter--;
			if(m_HidePanelCounter <= 0)
			{
				m_HidePanelCounter = 0;
				m_Transparent.Hide();
			}
		}
		switch(m_CurrentPanel)
		{
		case _PanelType.PreGame:
		case _PanelType.SequelFacebook:
			Util.UpdateClass(m_PreGamePanel);
			break;
		case _PanelType.PostGame:
			
			Util.UpdateClass(m_PostGamePanel);
			break;
		case _PanelType.BuyLifes:
			Util.UpdateClass(m_BuyLife);
			break;
		case _PanelType.Update:
			Util.UpdateClass(m_UpdatePanel);
			break;
		case _PanelType.MoreStarsNeeded:
		case _PanelType.MissingPackData:
		case _PanelType.LoginToFacebook:
		case _PanelType.NeedMoreFriends:
		case _PanelType.EnjoyingPictureBingo:
			
			Util.UpdateClass(m_MoreStarsNeeded);
			break;
		case _PanelType.BuyBooster:
			Util.UpdateClass(m_BuyBoosterPanel);
			break;
		case _PanelType.BoosterUnlock:
			Util.UpdateClass(m_BoosterUnlockPanel);
			break;
		case _PanelType.Continue:
			Util.UpdateClass(m_ContinuePanel);
			break;
		case _PanelType.CompletePreviousLevels:
			Util.UpdateClass(m_CompleteLevel);
			break;
		}
	}

	public override void Destroy ()
	{
		Util.DestroyClass(m_PreGamePanel);
		Util.DestroyClass (m_BuyLife);
		Util.DestroyClass(m_MoreStarsNeeded);
		Util.DestroyClass(m_BuyBoosterPanel);
		Util.DestroyClass(m_BoosterUnlockPanel);
		Util.DestroyClass(m_PostGamePanel);
		Util.DestroyClass(m_ContinuePanel);
		Util.DestroyClass(m_UpdatePanel);
		Util.DestroyClass(m_CompleteLevel);

		Util.Destroy(m_Transparent);
	}
	/// <summary>
	/// Asking for the panel that is already current does nothing, so its text and Show call are not
	/// repeated.
	/// </summary>
	public void ShowPanel(_PanelType _panel)
	{
		// currenet panel is already on show, return!
		if(m_CurrentPanel == _panel)
		{
			return;
		}
		m_ModifyPanel = true;
		m_CurrentPanel = _panel;
		
		if(_panel == _PanelType.PostGame)
		{
			// The ambient sound starts only if it is not already playing; HidePanel stops it when
			// PostGame closes.
			if(!m_AmbientSnd.Playing)
			{
				m_AmbientSnd.Play();
			}
		}
		else if(_panel == _PanelType.MissingPackData)
		{		
			m_MoreStarsNeeded.SetCorrectText(_PanelType.MissingPackData);
			
			// download new packages if nescessary.
			if(NetworkTest.Instance != null && NetworkTest.Instance.DoWeHaveInternetAccess)
			{
				CParse.Instance.DownloadNextPicturePacks();
			}
		}
		else if(_panel == _PanelType.MoreStarsNeeded)
		{
			m_MoreStarsNeeded.SetCorrectText(_PanelType.MoreStarsNeeded);
		}
		else if(_panel == _PanelType.LoginToFacebook)
		{
			m_MoreStarsNeeded.SetCorrectText(_PanelType.LoginToFacebook);
		}
		else if(_panel == _PanelType.SequelFacebook)
		{

		}
		else if(_panel == _PanelType.EnjoyingPictureBingo)
		{
			m_MoreStarsNeeded.SetCorrectText(_PanelType.EnjoyingPictureBingo);
		}
		else if(_panel == _PanelType.NeedMoreFriends)
		{
			m_MoreStarsNeeded.SetCorrectText(_PanelType.NeedMoreFriends);
		}
	}
	/// <summary>
	/// Hides the current panel, stopping the ambient sound for PostGame, then sets the current
	/// panel to None and raises m_ModifyPanel.
	/// </summary>
	public void HidePanel()
	{
		switch(m_CurrentPanel)
		{
		case _PanelType.PreGame:
		case _PanelType.SequelFacebook:
			m_PreGamePanel.Hide();
			break;
		case _PanelType.BuyLifes:
			m_BuyLife.Hide();
			break;
		case _PanelType.Update:
			m_UpdatePanel.Hide();
			break;
		case _PanelType.MoreStarsNeeded:
		case _PanelType.MissingPackData:
		case _PanelType.LoginToFacebook:
		case _PanelType.EnjoyingPictureBingo:
		case _PanelType.NeedMoreFriends:
			m_MoreStarsNeeded.Hide();
			break;
		case _PanelType.PostGame:
			m_PostGamePanel.Hide();

			m_AmbientSnd.Stop();
			break;
		case _PanelType.BuyBooster:
			m_BuyBoosterPanel.Hide();
			break;
		case _PanelType.BoosterUnlock:
			// BoosterUnlock stays current, and the raised flag makes the next FixedUpdate call its
			// Show again.
			m_ModifyPanel = true;
			return; // we do not want to reset the current panel to none.
		case _PanelType.Continue:
			m_ContinuePanel.Hide();
			break;
		case _PanelType.CompletePreviousLevels:
			m_CompleteLevel.Hide();
			break;
		}
		
		m_ModifyPanel = true;
		m_CurrentPanel = _PanelType.None;

		// PreviousPanel is cleared before the recursive call, so that call, finding None current
		// and no previous panel, does nothing more. ShowPanel then reopens the saved panel; for
		// example, closing BuyBooster with PreviousPanel set to PreGame brings PreGame back.
		if(m_PreviousPanel != _PanelType.None)
		{
			_PanelType temp = m_PreviousPanel;
			m_PreviousPanel = _PanelType.None;
			HidePanel();
			ShowPanel(temp);
		}
	}
	/// <summary>
	/// Frames left before the transparency quad hides; see Update.
	/// </summary>
	int m_HidePanelCounter = 5;
}
