using System.IO;
using Xunit;

/// <summary>
/// Playing a level from the map, by typed taps at the places the panels build their buttons (design
/// x,y from the top is tapped at x, 2048-y). The tests read the grid only to choose the cell.
/// </summary>
public class PlayTests
{
	static Game_Main Main { get { return Game.Instance.Main; } }
	static CGame_Panels._PanelType Panel { get { return Game.Instance.GamePanels.CurrentPanel; } }

	// Grid cells are 240 apart from 284,602, five a row.
	static void TapCell( int _cell )
	{
		Harness.Run( "tap " + (284 + 240 * (_cell % 5)) + " " + (2048 - 602 - 240 * (_cell / 5)), "wait 5" );
	}

	static int Matching() { return Main.Grid.Images.FindIndex( c => c.Name == Main.CurrentPicture.Name ); }
	static int Other() { return Main.Grid.Images.FindIndex( c => !c.Selected && c.Name != Main.CurrentPicture.Name ); }

	// A new player is taken from the map into pack 1's tutorial level; each right tap fills the grid.
	static void PlayFirstLevel()
	{
		Harness.Start( 300 );
		for(int i = 0; i < 40 && Main.PanelType == CGame_Panels._PanelType.None; i++)
			TapCell( Matching() );
		Harness.Run( "wait 60" );
	}

	// The post-game close button (1334,118), then pack 2's button on the map.
	static void OpenPack2()
	{
		PlayFirstLevel();
		Harness.Run( "tap 1334 1930", "wait 120", "tap 576 554", "wait 60" );
	}

	static void StartPack2() { OpenPack2(); Harness.Run( "tap 768 908", "wait 30" ); }

	[Fact]
	public void TheMapSwitchesSoundScrollsAndOpensOnlyUnlockedPacks()
	{
		PlayFirstLevel();
		Harness.Run( "tap 1334 1930", "wait 120" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
		Assert.Equal( 3, Main.m_Map.Buttons[0].StarsToShow );

		Harness.Run( "tap 580 1964", "wait 5", "tap 740 1964", "wait 5" );
		Assert.Equal( "0", Game.Instance.PlayerPrefsClass.GetKeyValue( "music" ) );
		Assert.Equal( "0", Game.Instance.PlayerPrefsClass.GetKeyValue( "sfx" ) );

		Harness.Run( "tap 848 956", "wait 30" );
		Assert.Equal( CGame_Panels._PanelType.MoreStarsNeeded, Panel );
		Harness.Run( "tap 1334 1618", "wait 60", "tap 576 554", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Panel );
		// A drag down takes pack 2's button down with it, showing the packs above.
		Harness.Run( "tap 1334 1930", "wait 60", "drag 768 1000 768 600 20", "wait 60" );
		Assert.True( Main.m_Map.Buttons[1].m_Picture.QuadBatch.ObjectPtr.GetComponent<UnityEngine.Renderer>().bounds.center.y < -870.0f );
	}

	[Fact]
	public void PreGameClosesByButtonOrBackKeyAndLetsGoStartsThePack()
	{
		OpenPack2();
		Assert.True( Harness.Logged( "Pack Name: Pack 2 [ 2 ]" ) );
		Assert.NotNull( Game.Instance.GamePanels.PreGame.BoosterIcon );
		Harness.Run( "tap 1334 1930", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
		Harness.Run( "tap 576 554", "wait 60", "key Escape", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
		Harness.Run( "tap 576 554", "wait 60", "tap 768 908", "wait 30" );
		Assert.Equal( CGame_Panels._PanelType.None, Main.PanelType );
		Assert.Equal( 2, Main.m_Map.SelectedPack.m_PackID );
	}

	[Fact]
	public void TutorialTapsTurnItsPagesAndMarkOnlyTheCalledPicture()
	{
		Harness.Start( 300 );
		Assert.True( Harness.Logged( "Page 1: WelcomeScreen" ) );
		TapCell( Other() );
		Assert.True( Harness.Logged( "Page 2: PictureState" ) );
		TapCell( Other() );
		Assert.Equal( 0, Main.Grid.SelectedCount );
		int cell = Matching();
		TapCell( cell );
		Assert.True( Main.Grid.Images[cell].Selected );
		Assert.True( Harness.Logged( "Page 3: NextState" ) );
		Assert.Equal( 120.0f, Main.LevelTimer );
	}

	// A marked cell's found overlay bounces in: from small, over its size, then it settles.
	[Fact]
	public void AMarkedCellsOverlayBouncesAndSettles()
	{
		Harness.Start( 300 );
		TapCell( Other() );
		int cell = Matching();
		Harness.Run( "tap " + (284 + 240 * (cell % 5)) + " " + (2048 - 602 - 240 * (cell / 5)) );
		UIQuadObject overlay = (UIQuadObject)typeof( CGrid.CImage ).GetField( "m_Overlay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).GetValue( Main.Grid.Images[cell] );
		float low = overlay.GlobalScale, high = low;
		for(int i = 0; i < 240; i++)
		{
			Harness.Run( "wait 1" );
			low = System.Math.Min( low, overlay.GlobalScale );
			high = System.Math.Max( high, overlay.GlobalScale );
		}
		Assert.InRange( low, 0.5f, 0.7f );
		Assert.True( high > 1.1f );
		Assert.Equal( 1.0f, overlay.GlobalScale, 3 );
		Assert.True( overlay.isVisible );
	}

	[Fact]
	public void AWrongTapCostsTimeAndAFullChargerAddsIt()
	{
		StartPack2();
		// The called picture drops in over its column after two seconds.
		Harness.Run( "wait 150" );
		Assert.True( Main.ColumnPicture.isVisible );
		float timer = Main.LevelTimer;
		TapCell( Other() );
		Assert.InRange( timer - Main.LevelTimer, 3.0f, 3.2f );
		// Seven right answers fill the bar: a cell, or Next (443,1878) for a picture not in the grid.
		for(int i = 0; i < 8 && !Main.Charger.isExpired; i++)
		{
			if(Matching() < 0) Harness.Run( "tap 300 170", "wait 5" );
			else TapCell( Matching() );
		}
		Assert.True( Main.Charger.isExpired );
		timer = Main.LevelTimer;
		Harness.Run( "tap 1095 170", "wait 1" );
		Assert.InRange( Main.LevelTimer - timer, 4.9f, 5.0f );
		Assert.False( Main.Charger.isExpired );
	}

	[Fact]
	public void OutOfTimeTakesALifeAndGiveUpShowsThePostGame()
	{
		StartPack2();
		Harness.Run( "wait 7300" );
		Assert.Equal( CGame_Panels._PanelType.Continue, Panel );
		Assert.Equal( 4, CMetaData.Instance.Lives );
		Harness.Run( "tap 780 496", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.PostGame, Panel );
		Assert.Equal( 4, CMetaData.Instance.Lives );
	}

	[Fact]
	public void ContinueAsksTheBillerWhichAnswersUnpaid()
	{
		StartPack2();
		Harness.Run( "wait 7300", "tap 800 1048", "wait 60" );
		Assert.True( Harness.Logged( "Unibiller.initiatePurchase: Picture Bingo - Continue (not paid)" ) );
		Assert.True( Harness.Logged( "Purchase Failed: UserCancelled" ) );
		Assert.Equal( 0.0f, Main.LevelTimer );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
	}

	// A device that has played up to _silver, and a downloaded pack's pictures (the embedded pack 1's).
	static void Device( int _silver, int _downloaded )
	{
		string device = Harness.NewDevice( string.Join( ",", System.Linq.Enumerable.Range( 1, _silver ) ) );
		Directory.CreateDirectory( Path.Combine( device, "packs" ) );
		File.Copy( Path.Combine( System.AppContext.BaseDirectory, "Resources/data/1.xml" ), Path.Combine( device, "packs", _downloaded + ".xml" ) );
		Harness.Start( 300, device );
	}

	// The level-20 pack (933,794 on the map) asks for gold on every pack before it; its panel closes at 1334,430.
	[Fact]
	public void TheLevel20PackNeedsGoldOnThePacksBefore()
	{
		Device( 19, 20 );
		Harness.Run( "tap 933 794", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.CompletePreviousLevels, Panel );
		for(int i = 1; i < 20; i++)
			CParse.Instance.UserData.AddToGoldPack( i );
		Harness.Run( "tap 1334 1618", "wait 60", "tap 933 794", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Main.PanelType );
	}

	// The store's last pack has one button (848,768 on the map), the slots past it are hidden; Next
	// (1030,903) on its post-game goes back to the map, and the download check past the store's end holds.
	[Fact]
	public void TheLastPackHasOneButtonAndNextAfterItGoesBackToTheMap()
	{
		Device( 24, 25 );
		Assert.Single( Main.m_Map.Buttons, b => b.m_PackID == 25 && b.m_Button.isVisible );
		Harness.Run( "tap 848 768", "wait 120", "tap 768 908", "wait 180" );
		for(int i = 0; i < 40 && Main.PanelType == CGame_Panels._PanelType.None; i++)
		{
			if(Matching() < 0) Harness.Run( "tap 300 170", "wait 5" );
			else TapCell( Matching() );
		}
		Harness.Run( "wait 60", "tap 1030 903", "wait 7200" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
		Assert.False( Harness.Logged( "Exception" ) );
	}

	[Fact]
	public void PostGameSavesTheLevelAndASecondStartKeepsPrefsAndPerformance()
	{
		PlayFirstLevel();
		Assert.Equal( CGame_Panels._PanelType.PostGame, Panel );
		Assert.True( Harness.Logged( "Total Lines: 12" ) );
		Assert.Contains( "packId=\"1\" lines=\"12\" matches=\"25\"", File.ReadAllText( Path.Combine( Harness.DataPath, "performance.xml" ) ) );
		Assert.Contains( "goldPacks=\"[1]\"", File.ReadAllText( Path.Combine( Harness.DataPath, "user.xml" ) ) );
		Harness.Run( "tap 1334 1930", "wait 120", "tap 580 1964", "wait 5" );

		Harness.Start( 300, Harness.DataPath );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
		Assert.Equal( "0", Game.Instance.PlayerPrefsClass.GetKeyValue( "music" ) );
		Assert.Equal( 2, CMetaData.Instance.MaxLevelReached );
		// Pack 1's pre-game (960,432 on the map) reads its best time back.
		Harness.Run( "tap 960 432", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Panel );
		Assert.Contains( CParse.Instance.UserData.Performance, p => p.PackID == 1 && p.Lines == 12 );
	}

	// Before the first level is passed, the continue panel's give up button is labelled map, and
	// goes there.
	[Fact]
	public void GiveUpOnTheFirstLevelGoesToTheMap()
	{
		Harness.Start( 300 );
		Main.Tutorial.HideTutorial( true );
		Main.LevelTimer = 0.5f;
		Harness.Run( "wait 90" );
		Assert.Equal( CGame_Panels._PanelType.Continue, Panel );
		Harness.Run( "tap 780 496", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
	}

	// Next (1030,903), tapped twice as the post-game slides off, moves on one pack; when that pack's
	// pictures are not on the device, the missing-pack panel shows and the pack played stays selected.
	[Fact]
	public void NextToAPackNotOnTheDeviceShowsTheMissingPackPanel()
	{
		Harness.Start( 300, Harness.NewDevice( "1,2" ) );
		Harness.Run( "tap 848 956", "wait 120", "tap 768 908", "wait 180" );
		for(int i = 0; i < 40 && Main.PanelType == CGame_Panels._PanelType.None; i++)
		{
			if(Matching() < 0) Harness.Run( "tap 300 170", "wait 5" );
			else TapCell( Matching() );
		}
		Harness.Run( "wait 60", "tap 1030 903", "tap 1030 903", "wait 120" );
		Assert.Equal( CGame_Panels._PanelType.MissingPackData, Panel );
		Assert.Equal( 3, Main.m_Map.SelectedPack.m_PackID );
	}

	// A pack of id 1000 and above is labelled map on the post-game's Next, which goes there.
	[Fact]
	public void NextOnAPack1000GoesToTheMap()
	{
		PlayFirstLevel();
		Main.m_Map.SelectedPack.m_PackID = 1000;
		Harness.Run( "tap 1030 903", "wait 120" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
	}

	// Direct calls on the map: a button's picture is its pack's icon from Resources; the second
	// vine block has leaves of its own; stepping back from the first pack keeps it.
	[Fact]
	public void MapButtonIconLeavesAndSteppingBackFromTheFirstPack()
	{
		Harness.Start( 300 );
		CMap.CLevelButton button = new CMap.CLevelButton();
		button.Load( CParse.Instance.FindPack( 2 ), 0, 2, "Pack 2", UnityEngine.Vector3.zero );
		Assert.Equal( "2", button.m_Picture.MaterialPtr.mainTexture.name );
		System.Collections.Generic.List<UnityEngine.Vector3> leaves = (System.Collections.Generic.List<UnityEngine.Vector3>)typeof( CMap )
			.GetField( "m_OriginalLeafPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).GetValue( Main.m_Map );
		Assert.Equal( leaves.Count, System.Linq.Enumerable.Count( System.Linq.Enumerable.Distinct( leaves ) ) );
		Assert.Equal( 1, Main.m_Map.SelectedPack.m_PackID );
		Main.m_Map.DecrementSelectedLevel();
		Assert.Equal( 1, Main.m_Map.SelectedPack.m_PackID );
	}
}
