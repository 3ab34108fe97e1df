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
		System.Collections.IList group = (System.Collections.IList)Harness.Own( Harness.Own( Game.Instance.GamePanels.PreGame, "m_PanelGroup" ), "m_Quads" );
		int quads = group.Count;
		Harness.Run( "tap 1334 1930", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.Map, Main.PanelType );
		Harness.Run( "tap 576 554", "wait 60" );
		Assert.Equal( quads, group.Count );
		Harness.Run( "key Escape", "wait 60" );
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
		UIQuadObject overlay = (UIQuadObject)Harness.Own( Main.Grid.Images[cell], "m_Overlay" );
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

	// The touches the engine hands the game in the next frame (its typed commands know only Began, Moved and Ended).
	static void Touch( UnityEngine.TouchPhase _phase )
	{
		var touches = (System.Collections.Generic.List<UnityEngine.Touch>)typeof( UnityEngine.Input ).GetField( "s_Touches", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static ).GetValue( null );
		touches.Clear();
		touches.Add( new UnityEngine.Touch { fingerId = 0, phase = _phase, position = new UnityEngine.Vector2( 768, 100 ), tapCount = 1 } );
		Harness.Run( "wait 1" );
		touches.Clear();
	}

	// A touch the system cancels is let go, so the next tap still reaches the grid.
	[Fact]
	public void ACanceledTouchIsLetGoAndTheNextTapCounts()
	{
		Harness.Start( 300 );
		Touch( UnityEngine.TouchPhase.Began );
		Touch( UnityEngine.TouchPhase.Canceled );
		Harness.Run( "wait 5" );
		Assert.Null( CGame_Controller.Instance.Touch );
		TapCell( Other() );
		Assert.True( Harness.Logged( "Page 2: PictureState" ) );
	}

	// A tap while no picture is called and a line is marked; the grid's teardown releases its cells.
	[Fact]
	public void ALineCountsWithNoCalledPictureAndTheGridReleasesItsCells()
	{
		StartPack2();
		typeof( Game_Main ).GetField( "m_CurrentPictureData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).SetValue( Main, null );
		for(int i = 0; i < 5; i++)
			Main.Grid.Images[i].Selected = true;
		TapCell( 10 );
		Assert.False( Harness.Logged( "NullReferenceException" ) );
		Assert.Equal( 1, Main.Grid.TotalLines );
		Main.Grid.Destroy();
		Assert.All( Main.Grid.Images, c => Assert.True( c.Picture.QuadBatch.ObjectPtr == null && c.Overlay.QuadBatch.ObjectPtr == null ) );
	}

	// Out of time with the last life: the no-lives layout has no broken heart.
	[Fact]
	public void ContinueWithNoLivesLeftShowsNoBrokenHeart()
	{
		OpenPack2();
		CMetaData.Instance.Lives = 1;
		Harness.Run( "tap 768 908", "wait 7330" );
		Assert.Equal( CGame_Panels._PanelType.Continue, Panel );
		Assert.Equal( 0, CMetaData.Instance.Lives );
		Assert.False( ((UIQuadObject)Harness.Own( Harness.Own( Game.Instance.GamePanels, "m_ContinuePanel" ), "m_BrokenHeart" )).isVisible );
	}

	// The friend to beat is the one just above the player, at most the fifth shown; the pre-game's
	// teardown releases its large panel.
	[Fact]
	public void TheFriendToBeatIsTheOneAboveWithinTheFiveShownAndPreGameReleasesItsPanel()
	{
		OpenPack2();
		FB.Login( "", null );
		CPreGame preGame = Game.Instance.GamePanels.PreGame;
		System.Collections.Generic.List<CPerformance> friends = CParse.Instance.FastestFriends;
		foreach(int player in new[] { 5, 6 })
		{
			friends.Clear();
			for(int i = 0; i < 7; i++)
				friends.Add( new CPerformance { FaceBookID = i == player ? FB.UserId : "friend" + i } );
			typeof( CPreGame ).GetMethod( "CheckUserAboveYourTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).Invoke( preGame, null );
			Assert.Same( friends[4], Main.FriendAboveYou );
		}
		fenrolio.CQuadBatch panel = (fenrolio.CQuadBatch)Harness.Own( preGame, "m_Panel" );
		Assert.NotNull( panel );
		preGame.Destroy();
		Assert.True( panel.ObjectPtr == null );
	}

	// Without friends the side map shows the player's own picture, which climbs to the level reached.
	[Fact]
	public void TheSideMapsOwnPictureClimbsToTheLevelReached()
	{
		PlayFirstLevel();
		Harness.Run( "tap 1334 1930", "wait 120" );
		object sideMap = Harness.Own( Main.m_Map, "m_EdgeStalk" );
		CEdgeStalkFriend own = ((System.Collections.Generic.List<CEdgeStalkFriend>)Harness.Own( sideMap, "m_FriendPictures" ))[0];
		Assert.Equal( 2, CMetaData.Instance.MaxLevelReached );
		Assert.Equal( 2, own.m_LevelPosition );
	}

	// Before any pack is listed the side map builds no stalks; its teardown releases all it built.
	[Fact]
	public void TheSideMapWaitsForThePacksAndReleasesAllItBuilt()
	{
		Harness.Start( 300 );
		System.Collections.Generic.List<CPackData> packs = CParse.Instance.m_CompletePackList;
		CEdgeStalk early = new CEdgeStalk();
		CParse.Instance.m_CompletePackList = new System.Collections.Generic.List<CPackData>();
		early.FixedUpdate();
		early.FixedUpdate();
		Assert.Empty( (System.Collections.Generic.List<UIQuadObject>)Harness.Own( early, "m_Stalks" ) );
		CParse.Instance.m_CompletePackList = packs;

		CEdgeStalk sideMap = (CEdgeStalk)Harness.Own( Main.m_Map, "m_EdgeStalk" );
		System.Collections.Generic.List<UIQuadObject> quads = new System.Collections.Generic.List<UIQuadObject> { (UIQuadObject)Harness.Own( sideMap, "m_WhiteBox" ), (UIQuadObject)Harness.Own( sideMap, "m_ScreenOverlay" ) };
		foreach(CEdgeStalkFriend f in (System.Collections.Generic.List<CEdgeStalkFriend>)Harness.Own( sideMap, "m_FriendPictures" ))
			quads.AddRange( new[] { f.m_FriendBackground, f.m_FriendPicture } );
		Assert.Equal( 4, quads.Count );
		sideMap.Destroy();
		Assert.All( quads, q => Assert.True( q.QuadBatch.ObjectPtr == null ) );
	}

	// The map's swiper locks x: a drag off the screen's middle moves the offset on y alone. A z
	// minimum without a z maximum still clamps z.
	[Fact]
	public void TheSwiperKeepsItsLockedAxisAndClampsZByAMinimumAlone()
	{
		Harness.Start( 300 );
		Harness.Run( "drag 400 1000 400 600 20" );
		Assert.Equal( 0.0f, CSwiper.Instance.OffsetPosition.x );
		Assert.NotEqual( 0.0f, CSwiper.Instance.OffsetPosition.y );
		CSwiper.Instance.m_MinPosition.z = -10.0f;
		CSwiper.Instance.OffsetPosition = new UnityEngine.Vector3( 0.0f, 0.0f, -20.0f );
		Harness.Run( "wait 1" );
		Assert.Equal( -10.0f, CSwiper.Instance.OffsetPosition.z );
	}

	// The quit, with the level-20 pack's complete-previous-levels panel shown, frees the panel's batches.
	[Fact]
	public void TheQuitFreesTheShownCompletePreviousLevelsPanel()
	{
		Device( 19, 20 );
		Harness.Run( "tap 933 794", "wait 60" );
		Assert.Equal( CGame_Panels._PanelType.CompletePreviousLevels, Panel );
		object complete = Harness.Own( Game.Instance.GamePanels, "m_CompleteLevel" );
		System.Func<string, object> own = f => Harness.Own( complete, f );
		object[] batches = { own( "m_Panel" ), ((UIQuadObject)own( "m_CloseButton" )).QuadBatch, ((UIQuadObject)own( "m_Fairy" )).QuadBatch };
		UnityEngine.Engine.Quit();
		Assert.DoesNotContain( fenrolio.UIQuadBatcher.Instance.Batches, b => System.Array.IndexOf( batches, b ) >= 0 );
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
		System.Collections.Generic.List<UnityEngine.Vector3> leaves = (System.Collections.Generic.List<UnityEngine.Vector3>)Harness.Own( Main.m_Map, "m_OriginalLeafPosition" );
		Assert.Equal( leaves.Count, System.Linq.Enumerable.Count( System.Linq.Enumerable.Distinct( leaves ) ) );
		Assert.Equal( 1, Main.m_Map.SelectedPack.m_PackID );
		Main.m_Map.DecrementSelectedLevel();
		Assert.Equal( 1, Main.m_Map.SelectedPack.m_PackID );
	}
}
