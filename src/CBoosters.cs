/*
 * Runs the in-game boosters on a 5x5 picture grid whose cells are numbered 0 to 24 row by row.
 * UseBooster sends a booster value to its Create method. Instant boosters (free line, random
 * pictures) act on Game.Instance.Main.Grid straight away. Timed ones (auto-pilot, freeze,
 * choose-it) set a flag and a timer, and FixedUpdate ticks whichever one the single
 * m_SelectedBooster field names. Initialise must run first, because the Create and Clear methods
 * show and hide the banner, icon, text and fairy widgets it builds; the first FixedUpdate fills
 * the line table.
 */
using UnityEngine;
using System.Collections.Generic;
using fenrolio;

public class CBoosters : CBaseClass
{
	/// <summary>
	/// Several names share a value: Fire and RingOfFire are 3, Autopilot and AutoPilot are 4,
	/// Random and RandomPic are 6, and Challenge1 and ChooseItOrLooseIt are 7. They compare equal
	/// and hit the same switch cases. None and Challenge2 to Challenge5 (8 to 11) have no case in
	/// UseBooster, so they do nothing there.
	/// </summary>
	public enum _Booster
	{
		None = 0,
		FreeLine = 1,
		Freeze = 2,
		RingOfFire = 3,
		AutoPilot = 4,
		BingoWings = 5,
		RandomPic = 6,
		ChooseItOrLooseIt = 7,
		Fire = 3,
		Autopilot = 4,
		Random = 6,
		Challenge1 = 7,
		Challenge2 = 8,
		Challenge3 = 9,
		Challenge4 = 10,
		Challenge5 = 11,
	};
	public bool IsAutoPilotEnabled { get { return m_IsTimerAutoPilotEnabled; } }

	/// <summary>
	/// Seconds of auto-pilot left in total; CreateBoosterAutoPilot resets it to 5, or to 30 when
	/// the in-game cheat is on.
	/// </summary>
	float m_BoosterAutoPilotTimer = 5.00F;
	bool m_IsTimerAutoPilotEnabled = false;
	/// <summary>
	/// Seconds until the next automatic move; it restarts after each move.
	/// </summary>
	float m_AutoPilotPauseTimer = 0.00F;
	/// <summary>
	/// Sets the pause to zero so the very first tick makes a move. It also shows the fairy helper
	/// and spawns the FairyAppear prefab at a fixed position.
	/// </summary>
	public void CreateBoosterAutoPilot()
	{
		m_IsTimerAutoPilotEnabled = true;
		m_SelectedBooster = _Booster.AutoPilot;
		m_BoosterAutoPilotTimer = 5.00F;
		m_AutoPilotPauseTimer = 0.00F; // Instantly snap a box!

		m_FairyHelp.Show();

		if(Game.Instance.Main.InGameCheat)
		{
			m_BoosterAutoPilotTimer = 30.0F;
		}

		GameObject.Instantiate((GameObject)Resources.Load("prefabs/FairyAppear"), new Vector3(-484.0F,760,0), Quaternion.identity ); 
	}
	/// <summary>
	/// FixedUpdate calls this only while AutoPilot is selected. The total countdown is checked
	/// before the pause, so on the tick when it runs out the enabled flag is already false and no
	/// move is made. With 5 seconds and 1.2-second pauses, moves come near 0, 1.2, 2.4, 3.6 and 4.8
	/// seconds.
	/// </summary>
	public void ProcessAutoPilotTimer()
	{
		m_BoosterAutoPilotTimer -= Time.deltaTime;
		if(m_BoosterAutoPilotTimer <= 0)
		{
			ClearAutoPilotBooster();
		}
		if(m_IsTimerAutoPilotEnabled)
		{
			m_AutoPilotPauseTimer -= Time.deltaTime;
			if(m_AutoPilotPauseTimer <= 0.0F)
			{
				if(!Game.Instance.Main.InGameCheat)
				{
					m_AutoPilotPauseTimer = 1.20F;
				}
				else
				{
					m_AutoPilotPauseTimer = 0.250F;
				}
				// Each move clicks the current picture if the grid holds it, or else asks Main for
				// the next picture.
				if(Game.Instance.Main.Grid.DoesPictureExistInGrid(Game.Instance.Main.CurrentPicture))
				{
					Game.Instance.Main.Grid.ClickPicture();
				}
				else
				{
					// get the next picture!
					Game.Instance.Main.ClickNext(false);
				}
				// A full grid ends the auto-pilot early, whatever time is left.
				if(Game.Instance.Main.Grid.IsGridFull())
				{
					ClearAutoPilotBooster();
				}
			}
		}
	}
	/// <summary>
	/// Also ends the auto-pilot selection, so FixedUpdate stops ticking it. It needs the fairy quad
	/// that LoadExtraBoosterGraphics builds.
	/// </summary>
	public void ClearAutoPilotBooster()
	{
		m_BoosterAutoPilotTimer = 0.00F;
		m_IsTimerAutoPilotEnabled = false;
		m_SelectedBooster = _Booster.None;
		m_FairyHelp.Hide();
	}

	public bool IsBingoWingsEnabled { get { return m_IsBingoWingsEnabled; } }
	bool m_IsBingoWingsEnabled = false;
	/// <summary>
	/// Only raises the flag exposed by IsBingoWingsEnabled and records the selection; FixedUpdate
	/// has no case for this booster.
	/// </summary>
	public void CreateBoosterBingoWings()
	{
		m_IsBingoWingsEnabled = true;
		m_SelectedBooster = _Booster.BingoWings;
	}

	float m_TimerChooseItTimer = 3.00F;
	bool m_IsTimerChooseItEnabled = false;
	/// <summary>
	/// Swaps the texture on the icon it shares with the ring-of-fire booster, sets the banner text,
	/// then shows the bar, icon and text together.
	/// </summary>
	public void CreateBoosterChooseIt()
	{
		m_TimerChooseItTimer = 3.00F;
		m_IsTimerChooseItEnabled = true;
		m_SelectedBooster = _Booster.ChooseItOrLooseIt;

		Util.UpdateQuadWithNewResource(m_BoosterIcon, "popup/pregame/icon_chooseit_looseit.png");
		m_BoosterIcon.SetSize(new Vector2(229.00F,227.00F) * 1.00F);

		m_BoosterText.Text("You Choose", true);
		m_BoosterTextBar.Show();
		m_BoosterIcon.Show();
		m_BoosterText.Show();
	}
	/// <summary>
	/// Clears the booster once its countdown field is at or below zero. FixedUpdate calls this only
	/// while ChooseItOrLooseIt is selected.
	/// </summary>
	public void ProcessChooseItTimer()
	{
		if(m_IsTimerChooseItEnabled)
		{
			if(m_TimerChooseItTimer <= 0.0F)
			{
				ClearChooseItBooster();
			}
		}
	}
	/// <summary>
	/// Hides the shared bar, icon and text, even if the ring-of-fire booster was the one showing
	/// them.
	/// </summary>
	public void ClearChooseItBooster()
	{
		m_TimerChooseItTimer = 0.00F;
		m_IsTimerChooseItEnabled = false;
		m_SelectedBooster = _Booster.None;
		m_BoosterTextBar.Hide();
		m_BoosterIcon.Hide();
		m_BoosterText.Hide();
	}
	float m_TimerFreezeTimer = 10.00F;
	bool m_IsTimerFreezeEnabled = false;

	/// <summary>
	/// Starts a 10-second countdown that ProcessFreezeTimer runs down.
	/// </summary>
	public void CreateBoosterFreeze()
	{
		m_TimerFreezeTimer = 10.00F;
		m_IsTimerFreezeEnabled = true;
		m_SelectedBooster = _Booster.Freeze;
	}

	/// <summary>
	/// When 0, CreateBoosterLine completes the line nearest to done; any other value uses the
	/// random-line method.
	/// </summary>
	int m_PickLineType = 0;
	/// <summary>
	/// When the 10 seconds run out it drops the flag and sets the selection to None, which also
	/// ends FixedUpdate's calls to this method.
	/// </summary>
	public void ProcessFreezeTimer()
	{
		if(m_IsTimerFreezeEnabled)
		{
			m_TimerFreezeTimer -= Time.deltaTime;
			if(m_TimerFreezeTimer <= 0.0F)
			{
				m_IsTimerFreezeEnabled = false;
				m_SelectedBooster = _Booster.None;
			}
		}
	}
	
	/// <summary>
	/// Twelve comma-separated cell lists, each a five-cell winning line. With cells numbered row by
	/// row, a cell's index is row*5+col.
	/// </summary>
	List<string> m_BoosterLines = new List<string>();
	public List<string> BoosterLines { get { return m_BoosterLines; } }
	/// <summary>
	/// Clears the list first, so a second call cannot duplicate entries. FixedUpdate calls it once,
	/// on its first tick.
	/// </summary>
	public void InitialiseBoosterLineChecks()
	{
		Util.Log(this, "[CBOOSTER LINE]");
		m_BoosterLines.Clear();
		
		// Horizontal Lines.
		m_BoosterLines.Add("0,1,2,3,4");
		m_BoosterLines.Add("5,6,7,8,9");
		m_BoosterLines.Add("10,11,12,13,14");
		m_BoosterLines.Add("15,16,17,18,19");
		m_BoosterLines.Add("20,21,22,23,24");
		
		// Vertical Lines.
		m_BoosterLines.Add("0,5,10,15,20");
		m_BoosterLines.Add("1,6,11,16,21");
		m_BoosterLines.Add("2,7,12,17,22");
		m_BoosterLines.Add("3,8,13,18,23");
		m_BoosterLines.Add("4,9,14,19,24");
		
		// Diaganol Lines.
		m_BoosterLines.Add("0,6,12,18,24");
		// This is the anti-diagonal; both diagonals share the centre cell 12.
		m_BoosterLines.Add("4,8,12,16,20");
	}
	/// <summary>
	/// Works on the table built in FixedUpdate, so it depends on at least one FixedUpdate having
	/// run.
	/// </summary>
	private void CreateBoosterLine()
	{
		Util.Log(this, "[CBOOSTER LINE] Create");
		if(m_PickLineType == 0)
		{
			BuildLineCountList();
		}
		else
		{
			// Create a line - the easy line method.
			int iLineID = -1;
			int iTimerCounter = 0;
			bool bFoundNewLine = false;
			
			do
			{
				// The integer form of Range excludes its top bound, so this gives 0 to 11, one
				// value per table entry.
				iLineID = UnityEngine.Random.Range(0, 12);
				// Check for a new line, make sure there is not a line here already by randomly using our boosters.
				if(CheckForNewBoosterLine(iLineID))
				{
					bFoundNewLine = true;
				}
				else
				{
					// Try again.
					iTimerCounter++;
					// After 5000 failed draws it treats every line as already complete and gives
					// up with -1.
					if(iTimerCounter >= 5000)
					{
						iLineID = -1; // No lines available, the grid is FULL!
						bFoundNewLine = true;
					}
				}
			} while(bFoundNewLine == false);
			
			
			if(iLineID == -1)
			{
				Util.Log(this, "We could not create a line so return.");
				return;
			}
			
			CreateNewBoosterLine(iLineID);
		}
	}
	
	/// <summary>
	/// Marks all five cells of the line at table index _id as used, part of a line and selected,
	/// then shows them. Cells that were already selected are simply marked again.
	/// </summary>
	private void CreateNewBoosterLine(int _id)
	{
		Util.Log(this, "[CBOOSTER LINE]");
		
		string[] asSplitString = m_BoosterLines[_id].Split(',');
		int[] asNumbers = new int[asSplitString.Length];
		for(int i = 0; i < asSplitString.Length; ++i)
		{
			asNumbers[i] = int.Parse(asSplitString[i]);
			// Mark them all as selected.
			Game.Instance.Main.Grid.Images[asNumbers[i]].PictureData.Used = true;
			// Set all images to be part of this line.
			Game.Instance.Main.Grid.Images[asNumbers[i]].IsPartOfLine = true;
			Game.Instance.Main.Grid.Images[asNumbers[i]].Selected = true;
			Game.Instance.Main.Grid.Images[asNumbers[i]].Show();
		}
		// Grid.CheckLines runs only after all five cells are marked, so it sees the finished line.
		Game.Instance.Main.Grid.CheckLines();
		
		// If the line took the current picture, Main picks a new current picture.
		if(Game.Instance.Main.Grid.WasCurrentImagePartOfLine)
		{
			// Select next picture.
			Game.Instance.Main.SelectCurrentPicture();
		}
		
		// Check for game over.
		if(Game.Instance.Main.Grid.IsGridFull())
		{
			// When this line fills the grid, the game moves to the PostGame state, checks lines
			// again, refreshes the panel display and saves performance data, in that order.
			Game.Instance.Main.SetState(CGame_Panels._PanelType.PostGame);
			Game.Instance.Main.Grid.CheckLines();
			Game.Instance.Main.CheckPanelDisplay();
			Game.Instance.Main.SavePerformanceData();
		}
	}
	/// <summary>
	/// For each table index, the number of cells still missing from that line; BuildLineCountList
	/// rebuilds it on each call.
	/// </summary>
	List<int> m_PicturesNeededForLine = new List<int>();
	/// <summary>
	/// Finds the unfinished line closest to completion and completes it.
	/// </summary>
	private void BuildLineCountList()
	{
		Util.Log(this, "[CBOOSTER LINE] BuildLineCountList: m_BoosterLines Count: " + m_BoosterLines.Count);
		
		m_PicturesNeededForLine.Clear();
		
		int iNumberMatched = 0;
		for(int i = 0; i < m_BoosterLines.Count; ++i)
		{
			string[] asSplitString = m_BoosterLines[i].Split(',');
			int[] asNumbers = new int[asSplitString.Length];
			iNumberMatched = 0;
			for(int j = 0; j < asNumbers.Length; ++j)
			{
				asNumbers[j] = int.Parse(asSplitString[j]);
				// A cell counts if it is either part of a line or selected.
				if(Game.Instance.Main.Grid.Images[asNumbers[j]].IsPartOfLine == true || Game.Instance.Main.Grid.Images[asNumbers[j]].Selected == true)
				{
					iNumberMatched++;
				}
			}
			Util.Log(this, "[CBOOSTER LINE] Booster Line Amount To Get Counter: [ "+ i + " ] - " + iNumberMatched);
			
			// Example: row "5,6,7,8,9" with cells 6 and 8 selected gives 2 matched, so 3 still
			// needed.
			m_PicturesNeededForLine.Add(5 - iNumberMatched);
		}
		// Now Check what one has the lowest number of needed pictures!
		if(m_PicturesNeededForLine.Count > 0)
		{
			int iLowestNumber = -1;
			// The starting value of 6 is above the largest possible need of 5, so the first
			// eligible line always wins the first comparison.
			int iLowestValue = 6; // Values are 5 - 4, - 3, -2, -1, 0 so we want lower than 6!
			
			Util.Log(this, "[CBOOSTER LINE] BuildLineCountList: [ m_PicturesNeededForLine : " + m_PicturesNeededForLine.Count + " ]");
			
			for(int i = 0; i < m_PicturesNeededForLine.Count; ++i)
			{
				Util.Log(this, "[CBOOSTER LINE]: " + i + " m_PicturesNeededForLine: " + m_PicturesNeededForLine[i]);
				// Make sure we only use numbers over 0 because if it is zero it would have been used via the next line checker.
				
				if(m_PicturesNeededForLine[i] > 0 && m_PicturesNeededForLine[i] < iLowestValue)
				{
					// The strict less-than keeps the first of several equal lowest values, and
					// zeros are skipped because those lines are complete. Example: needs of 3, 2,
					// 4, ..., 2 give index 1.
					iLowestNumber = i;
					iLowestValue = m_PicturesNeededForLine[i];
					
					Util.Log(this, "[CBOOSTER LINE] We have found a line so use it! [ " + iLowestNumber + " ] [ " + iLowestValue + " ]");
				}
			}
			
			// If every line needs 0, no line is created.
			if(iLowestNumber > -1)
			{
				CreateNewBoosterLine(iLowestNumber);
			}
		}
	}
	/// <summary>
	/// Counts only cells marked part of a line. A line made only of selected cells still counts as
	/// free here.
	/// </summary>
	private bool CheckForNewBoosterLine(int _id)
	{
		string[] asSplitString = m_BoosterLines[_id].Split(',');
		int[] asNumbers = new int[asSplitString.Length];
		int iNumberMatched = 0;
		for(int i = 0; i < asSplitString.Length; ++i)
		{
			asNumbers[i] = int.Parse(asSplitString[i]);
			if(Game.Instance.Main.Grid.Images[asNumbers[i]].IsPartOfLine == true)
			{
				iNumberMatched++;
			}
		}
		
		if(iNumberMatched == 5)
		{
			Util.Log(this, "Already a line here so try again");
			return false;
		}
		return true;
	}
	bool m_IsRandomPicEnabled = false;
	public bool IsRandomPicEnabled { get { return m_IsRandomPicEnabled; } }
	/// <summary>
	/// Makes four random picks. Each pick resets the flag and the selection, so both are already
	/// off when this method returns.
	/// </summary>
	public void CreateBoosterRandomPic()
	{
		m_IsRandomPicEnabled = true;
		m_SelectedBooster = _Booster.RandomPic;

		for(int i = 0; i < 4; ++i)
		{
			ProcessBoosterRandomPic();
		}
	}
	/// <summary>
	/// Clicks one random cell that is not selected and does not hold the current picture.
	/// </summary>
	private void ProcessBoosterRandomPic()
	{
		bool bIHaveFoundSpace = false;
		int iRandomPicture = -1;
		CGrid.CImage ci = null;
		int iLoopCounter = 0;
		do
		{
			// Pick an image from this grid!
			iRandomPicture = UnityEngine.Random.Range(0, 25);
			
			ci = Game.Instance.Main.Grid.Images[iRandomPicture];
			if(ci.Selected == false && ci.Name != Game.Instance.Main.CurrentPicture.Name)
			{
				Game.Instance.Main.Grid.ClickSpecificImage(ci, false, true);
				bIHaveFoundSpace = true;
			}
			iLoopCounter++;
			// After 7500 draws it clicks whatever cell was drawn last, even a selected one or the
			// current picture, so the loop always ends.
			if(iLoopCounter >= 7500)
			{
				Game.Instance.Main.Grid.ClickSpecificImage(ci, false, true);
				bIHaveFoundSpace = true;
			}
		} while(bIHaveFoundSpace == false);

		m_IsRandomPicEnabled = false;
		m_SelectedBooster = _Booster.None;
	}
	
	bool m_IsRingOfFireEnabled = false;
	public bool IsRingOfFireEnabled { get { return m_IsRingOfFireEnabled; } }
	/// <summary>
	/// Shows the same shared banner, with the fire icon and the STRING_CHOOSE_IT_ACTIVATED
	/// localized text. ClearRingOfFireBooster undoes it.
	/// </summary>
	public void CreateBoosterRingOfFire()
	{
		m_IsRingOfFireEnabled = true;
		m_SelectedBooster = _Booster.RingOfFire;
		Util.UpdateQuadWithNewResource(m_BoosterIcon, "popup/pregame/icon_fire.png");
		m_BoosterIcon.SetSize(new Vector2(229.00F,227.00F) * 1.00F);
		m_BoosterText.Text(CLocalizedStrings.Instance.Get("STRING_CHOOSE_IT_ACTIVATED"), true);
		m_BoosterTextBar.Show();
		m_BoosterIcon.Show();
		m_BoosterText.Show();
	}
	
	/// <summary>
	/// Maps a cell to its grid neighbours, row by row, and clicks each of them. A corner has 3, an
	/// edge cell 5 and an inner cell 8. For example, 0 gives 1,5,6 and 6 gives 0,1,2,5,7,10,11,12.
	/// The cell itself is never in its own list.
	/// </summary>
	public void ProcessRingOfFire(int _id)
	{
		string sIDs = string.Empty;
		
		if(_id == 0)
		{
			sIDs ="1,5,6";
		}
		else if(_id == 1)
		{
			sIDs = "0,2,5,6,7";
		}
		else if(_id == 2)
		{
			sIDs = "1,3,6,7,8";
		}
		else if(_id == 3)
		{
			sIDs = "2,4,7,8,9"; 
		}
		else if(_id == 4)
		{
			sIDs = "3,8,9";
		}
		else if(_id == 5)
		{
			sIDs = "0,1,6,10,11";
		}
		else if(_id == 6)
		{
			sIDs = "0,1,2,5,7,10,11,12";
		}
		else if(_id == 7)
		{
			sIDs = "1,2,3,6,8,11,12,13";
		}
		else if(_id == 8)
		{
			sIDs = "2,3,4,7,9,12,13,14";
		}
		else if(_id == 9)
		{
			 sIDs = "3,4,8,13,14";
		}
		else if(_id == 10)
		{
			sIDs = "5,6,11,15,16";
		}
		else if(_id == 11)
		{
			sIDs = "5,6,7,10,12,15,16,17";
		}
		else if(_id == 12)
		{
			sIDs = "6,7,8,11,13,16,17,18";
		}
		else if(_id == 13)
		{
			sIDs = "7,8,9,12,14,17,18,19";
		}
		else if(_id == 14)
		{
			sIDs = "8,9,13,18,19";
		}
		else if(_id == 15)
		{
			sIDs = "10,11,16,20,21";
		}
		else if(_id == 16)
		{
			sIDs = "10,11,12,15,17,20,21,22";
		}
		else if(_id == 17)
		{
			sIDs = "11,12,13,16,18,21,22,23";
		}
		else if(_id == 18)
		{
			sIDs = "12,13,14,17,19,22,23,24";
		}
		else if(_id == 19)
		{
			 sIDs = "13,14,18,23,24";
		}
		else if(_id == 20)
		{
			sIDs = "15,16,21";
		}
		else if(_id == 21)
		{
			sIDs = "15,16,17,20,22";
		}
		else if(_id == 22)
		{
			sIDs = "16,17,18,21,23";
		}
		else if(_id == 23)
		{
			sIDs = "17,18,19,22,24";
		}
		else if(_id == 24)
		{
			sIDs = "18,19,23";
		}
		
		// _id must be 0 to 24. Any other value leaves sIDs empty, Split returns a single empty
		// piece, and int.Parse throws FormatException.
		string[] asSplitString = sIDs.Split(',');
		int[] asNumbers = new int[asSplitString.Length];
		CGrid.CImage ci = null;
		for(int i = 0; i < asSplitString.Length; ++i)
		{
			asNumbers[i] = int.Parse(asSplitString[i]);
			ci = Game.Instance.Main.Grid.Images[asNumbers[i]];
			Game.Instance.Main.Grid.ClickSpecificImage(ci, false, false);
		}
	}
	
	public void ClearRingOfFireBooster()
	{
		m_IsRingOfFireEnabled = false;
		m_SelectedBooster = _Booster.None;
		m_BoosterTextBar.Hide();
		m_BoosterIcon.Hide();
		m_BoosterText.Hide();
	}
	
	/// <summary>
	/// The banner bar, icon and text are shared by the choose-it and ring-of-fire boosters; the
	/// fairy quad belongs to the auto-pilot.
	/// </summary>
	UIQuadObject m_BoosterTextBar;
	UIQuadObject m_BoosterIcon;
	UIQuadObject m_FairyHelp;
	CLargeBitmapFont m_BoosterText;
	/// <summary>
	/// Builds every widget hidden; the Create methods show them later. The icon starts with the
	/// fire texture until a Create method swaps it.
	/// </summary>
	public void LoadExtraBoosterGraphics()
	{
		m_BoosterTextBar = Util.BuildQuad("popup/pregame/text_bar.png", -1.00F, null, new Vector3(768, 310), enums._ORIGIN.Center);
		m_BoosterTextBar.Hide();
		m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_fire.png", -2.00F, null, new Vector3(472, 310), enums._ORIGIN.Center);
		m_BoosterIcon.Hide();
		
		// Built from Game.Instance.m_FairyIcon, mirrored horizontally and drawn at half scale.
		Util.BuildUniqueQuad(ref m_FairyHelp, Game.Instance.m_FairyIcon, -5.0F,  new Vector3(256.0F, 280.0F, 0.0F), enums._ORIGIN.Center);
		m_FairyHelp.FlipHorizontal();
		m_FairyHelp.Hide();
		m_FairyHelp.GlobalScale = 0.50F;
		
		m_BoosterText = new CLargeBitmapFont();
		m_BoosterText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
		m_BoosterText.Colour = new Color(0.678f, 0.2666f, 0.5647f, 1.0f);
		m_BoosterText.SetDetails(CLocalizedStrings.Instance.Get("STRING_CHOOSE_IT_ACTIVATED"), new Vector2(846, 310), 0.50F, 1.00F, CLargeBitmapFont._Alignment.CENTER, -8.00F);
		m_BoosterText.Hide();
	}
	
	/// <summary>
	/// Only one booster is selected at a time; a new Create call replaces the selection, so
	/// FixedUpdate ticks just that one.
	/// </summary>
	_Booster m_SelectedBooster = _Booster.None;
	public _Booster SelectedBooster { get { return m_SelectedBooster; } }
	public _Booster PickRandomBooster()
	{
		// Gives 0 to 6. A roll of 5 reaches the final return, so FreeLine comes up 2 times in 7
		// and each other booster 1 time in 7; BingoWings is never returned.
		int iSelectedBooster = UnityEngine.Random.Range(0,7);
		
		if(iSelectedBooster == 0)
		{
			return _Booster.ChooseItOrLooseIt;
		}
		else if(iSelectedBooster == 1)
		{
			return _Booster.FreeLine;
		}
		else if(iSelectedBooster == 2)
		{
			return _Booster.Freeze;
		}
		else if(iSelectedBooster == 3)
		{
			return _Booster.RingOfFire;
		}
		else if(iSelectedBooster == 4)
		{
			return _Booster.RandomPic;
		}
		else if(iSelectedBooster == 6)
		{
			return _Booster.AutoPilot;
		}
		else if(iSelectedBooster == 7)
		{
			return _Booster.ChooseItOrLooseIt;
		}
		return _Booster.FreeLine;
	}
	
	bool m_HaveWeInitialisedBoosterLines = false;
	public override void Initialise ()
	{
		base.Initialise ();
		LoadExtraBoosterGraphics();
	}
	/// <summary>
	/// Builds the line table on the first tick, then ticks only the timed booster that is currently
	/// selected.
	/// </summary>
	public override void FixedUpdate ()
	{
		if(m_HaveWeInitialisedBoosterLines == false)
		{
			InitialiseBoosterLineChecks();
			m_HaveWeInitialisedBoosterLines = true;
		}
		
		switch(m_SelectedBooster)
		{
		case _Booster.ChooseItOrLooseIt:
			ProcessChooseItTimer();
			break;
		case _Booster.Freeze:
			ProcessFreezeTimer();
			break;
		case _Booster.AutoPilot:
			ProcessAutoPilotTimer();
			break;
		}
	}
	/// <summary>
	/// Booster values with no case here do nothing.
	/// </summary>
	public void UseBooster(_Booster _id)
	{
		switch(_id)
		{
		case _Booster.ChooseItOrLooseIt:
			CreateBoosterChooseIt();
			break;
		case _Booster.FreeLine:
			CreateBoosterLine();
			break;
		case _Booster.RingOfFire:
			CreateBoosterRingOfFire();
			break;
		case _Booster.Freeze:
			CreateBoosterFreeze();
			break;
		case _Booster.AutoPilot:
			CreateBoosterAutoPilot();
			break;
		case _Booster.BingoWings:
			CreateBoosterBingoWings();
			break;
		case _Booster.RandomPic:
			CreateBoosterRandomPic();
			break;
		}
	}

	/// <summary>
	/// Each Clear call hides the shared widgets and sets the selection to None. A running freeze
	/// keeps its flag but is no longer ticked, because FixedUpdate follows the selection.
	/// </summary>
	public void ClearBoosters()
	{
		ClearRingOfFireBooster();
		ClearChooseItBooster();
		ClearAutoPilotBooster();


		m_SelectedBooster = _Booster.None;
	}
	
	/// <summary>
	/// Releases the batches behind the banner bar and icon, then the banner text.
	/// </summary>
	public override void Destroy ()
	{
		fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterTextBar.QuadBatch, true);
		fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
	
	    Util.Destroy(ref m_BoosterText);
	}
}
