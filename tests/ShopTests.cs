using System;
using Xunit;
using B = CBoosters._Booster;
using P = CGame_Panels._PanelType;

// Lives, boosters, purchases, ads and local notifications. Design position x,y is tapped as "tap x (2048-y)".
public class ShopTests
{
	const string Continue = "tap 800 1048", LetsGo = "tap 768 908", PreGameClose = "tap 1334 1930", Pack1 = "tap 960 432",
		Pack2 = "tap 576 554", BoosterIcon = "tap 768 1174", Price = "tap 768 558", UnlockContinue = "tap 768 518",
		Refill = "tap 643 548", Video = "tap 643 1048", PowerBar = "tap 1095 170";

	static Game_Main Main { get { return Game.Instance.Main; } }
	static CPlayerPrefs Prefs { get { return Game.Instance.PlayerPrefsClass; } }
	static P Panel { get { return Game.Instance.GamePanels.CurrentPanel; } }
	static int Lives { get { return CMetaData.Instance.Lives; } }
	static void Run( params string[] _commands ) { Harness.Run( _commands ); }
	static string Pref( string _key ) { return Prefs.GetKeyValue( _key ); }
	// No internet here: NetworkTest stops checking and is told the device is online (or not).
	static void Online( bool _online = true ) { NetworkTest.Instance.gameObject.SetActive( false ); NetworkTest.Instance.m_DoWeHaveInternetAccess = _online; }

	// A returning player has silver on pack 1: no tutorial, and pack 2 (free line booster) open.
	static void Start( bool _returning = false, bool _online = false )
	{
		Harness.Start( 300, Harness.NewDevice( _returning ? "1" : null ), _online );
		// Online, the ads come from the ad server.
		if(_online) Harness.WaitUntil( () => Harness.Logged( "onInterstitialLoadedEvent" ) && Harness.Logged( "onRewardedVideoLoadedEvent" ) );
		// The sign-up runs off the main thread: wait for the map, or for a new player's first level.
		for(int i = 0; i < 200 && !(Main != null && (_returning ? Main.PanelType == P.Map : Main.PanelType == P.None && Main.m_Map.SelectedPack != null)); i++)
			Run( "wait 5" );
		Run( "wait 30" );
		if(!_returning) Main.Tutorial.HideTutorial( true );
	}

	// The booster a pack has in the store, as the level's booster, used by a tap on the full charger.
	static void Use( int _pack ) { Main.SelectedLevelBooster = (B)CParse.Instance.FindPack( _pack ).Booster; Main.AddToCharger( 100.0f ); Run( PowerBar, "wait 2" ); }

	// The level clock is put at its last half second.
	static void TimeRunsOut() { Main.LevelTimer = 0.5f; Run( "wait 90" ); }

	// A refill is due when its saved date is its delay (5 minutes) old.
	static void Expire( int _slot ) { Prefs.SetValue( "notification_" + _slot, CPlayerPrefs._Type.eString, "id:0,delaytype:1,delay:5,date:" + DateTime.Now.AddMinutes( -6 ) ); }

	static int Count( string _text ) { lock(Harness.Lines) return Harness.Lines.FindAll( l => l != null && !l.StartsWith( "Game:HandleLog" ) && l.Contains( _text ) ).Count; }

	[Fact]
	public void BuyLifeOpensWithNoLives_RefillIsUnpaid_VideoGivesALife_TimerClosesIt()
	{
		Start( false, true );
		for(int i = 0; i < 5; i++)
		{
			TimeRunsOut();
			Run( Continue, "wait 90", i < 4 ? LetsGo : PreGameClose, "wait 90" );
		}
		Assert.Equal( 0, Lives );
		// Playing with no lives left opens the buy-life panel instead.
		Run( Pack1, "wait 60" );
		Assert.Equal( P.BuyLifes, Panel );
		Run( Refill, "wait 90" );
		Assert.Equal( 1, Count( "Purchase Failed: UserCancelled" ) );
		Assert.Equal( 0, Lives );
		Run( Pack1, "wait 60", Video, "wait 90" );
		Assert.Equal( 1, Lives );
		Game.Instance.GamePanels.ShowPanel( P.BuyLifes );
		Run( "wait 60" );
		Expire( 1 );
		Run( "wait 90" );
		Assert.Equal( P.None, Panel );
		Assert.Equal( 2, Lives );
	}

	[Fact]
	public void EachBoosterDoesItsWorkInTheLevel()
	{
		// The charger runs outside the tutorial: a returning player plays pack 2.
		Start( true );
		Run( Pack2, "wait 120", LetsGo, "wait 120" );
		CBoosters boosters = Main.Boosters;
		Func<int> selected = () => Main.Grid.Images.FindAll( c => c.Selected ).Count;
		// Free line (pack 2).
		Use( 2 );
		Assert.Equal( 1, Main.Grid.TotalLines );
		// Ring of fire (pack 11): a tap on the bottom right cell marks the three around it.
		Use( 11 );
		Run( "tap 1244 486", "wait 2" );
		Assert.True( Main.Grid.Images[18].Selected && Main.Grid.Images[19].Selected && Main.Grid.Images[23].Selected );
		Assert.Equal( 8, selected() );
		// Random pictures (pack 4), then choose it or lose it (pack 7): the clock stops and any free cell can be taken.
		Use( 4 );
		Assert.Equal( 12, selected() );
		Use( 7 );
		int cell = Main.Grid.Images.FindIndex( c => !c.Selected );
		float clock = Main.LevelTimer;
		Run( "wait 30" );
		Assert.Equal( clock, Main.LevelTimer );
		Run( "tap " + (284 + 240 * (cell % 5)) + " " + (1446 - 240 * (cell / 5)), "wait 2" );
		Assert.True( Main.Grid.Images[cell].Selected );
		// Freeze (pack 3) stops the clock for its 10 s, then it runs again.
		Use( 3 );
		clock = Main.LevelTimer;
		Run( "wait 540" );
		Assert.Equal( clock, Main.LevelTimer );
		Run( "wait 600" );
		Assert.True( Main.LevelTimer < clock );
		// Autopilot (pack 5) picks the called pictures by itself for a few seconds; then bingo wings (pack 6).
		int before = selected();
		Use( 5 );
		Run( "wait 330" );
		Assert.False( boosters.IsAutoPilotEnabled );
		// Each pick marks the called picture, or calls the next one when it is not in the grid.
		Assert.True( selected() > before );
		Use( 6 );
		Assert.True( boosters.IsBingoWingsEnabled );
	}

	[Fact]
	public void FreeBoosterTimerGrantsOne_UnlockHandsItToPreGame_BarUsesIt()
	{
		Start( true );
		Prefs.SetKeyValue( "freebooster_datetime3", DateTime.Now.AddMinutes( -1 ).ToString() );
		Run( "wait 320" );
		Assert.True( CMetaData.Instance.FreeBooster );
		Assert.Equal( 2, Count( "AddFreeBoosterNotification" ) );
		Online();
		Run( Pack2, "wait 120", BoosterIcon, "wait 90", Price, "wait 120" );
		Assert.Equal( 1, Count( "We are using a free booster" ) );
		Run( UnlockContinue, "wait 120" );
		Assert.Equal( P.PreGame, Panel );
		Assert.Equal( B.FreeLine, Main.SelectedLevelBooster );
		Run( LetsGo, "wait 120" );
		Main.AddToCharger( 100.0f );
		Run( PowerBar, "wait 2" );
		Assert.Equal( 1, Main.Grid.TotalLines );
	}

	[Fact]
	public void BoosterSaleIsUnpaid_IgnoredOffline_RatingOpensTheStore()
	{
		Start( true );
		Run( Pack2, "wait 120", BoosterIcon, "wait 90" );
		Online( false );
		Run( Price, "wait 90" );
		Assert.Equal( P.BuyBooster, Panel );
		Online();
		Run( Price, "wait 90" );
		Assert.Equal( 1, Count( "FreeLine (not paid)" ) );
		Assert.Equal( 1, Count( "Purchase Failed: UserCancelled" ) );
		// From level 10 the offer is the booster free for rating the app, once.
		Main.m_Map.SelectedPack.CalculatedLevel = 10;
		Main.SetState( P.BuyBooster );
		Run( "wait 90", Price, "wait 120" );
		Assert.Equal( 1, Count( "OpenURL: https://play.google.com/store/" ) );
		Assert.Equal( "0", Pref( "ratethisapp" ) );
		Assert.Equal( B.FreeLine, Main.SelectedLevelBooster );
	}

	[Fact]
	public void APaidPurchaseGrantsEachItem()
	{
		Start( true );
		Run( Pack2, "wait 120", LetsGo, "wait 120" );
		TimeRunsOut();
		Assert.Equal( 4, Lives );
		Unibiller.TestAnswersPaid = true;
		try
		{
			Run( Continue, "wait 60" );
			Assert.Equal( P.None, Main.PanelType );
			Assert.InRange( Main.LevelTimer, 28.0f, 30.0f );
			Assert.Equal( 1, Main.m_ContinuesUsed );
			Unibiller.initiatePurchase( Unibiller.AllPurchasableItems[0], string.Empty );
			Assert.Equal( 5, Lives );
			Assert.Equal( "5", Pref( "lives" ) );
			for(int i = 2; i < 9; i++)
			{
				Main.SelectedLevelBooster = B.None;
				Unibiller.initiatePurchase( Unibiller.AllPurchasableItems[i], string.Empty );
				Run( "wait 10" );
				Assert.Equal( P.BoosterUnlock, Panel );
				Assert.Equal( B.FreeLine, Main.SelectedLevelBooster );
			}
		}
		finally
		{
			Unibiller.TestAnswersPaid = false;
		}
	}

	// A failed request's retry is OnlineTests' offline test.
	[Fact]
	public void AdsRequestedAtStart_ShownAndRequestedAgain()
	{
		Start( false, true );
		Assert.Equal( 1, Count( "MoPub.requestInterstitialAd" ) );
		Assert.Equal( 1, Count( "MoPub.requestRewardedVideo" ) );
		TimeRunsOut();
		Run( Continue, "wait 90", PreGameClose, "wait 60" );
		Assert.Equal( 1, Count( "MoPub.showInterstitialAd" ) );
		Assert.Equal( 2, Count( "MoPub.requestInterstitialAd" ) );
	}

	[Fact]
	public void LifeSpentOnTimeOut_SavedAndNotified_NextCancelsIt_TimerRefills()
	{
		Start();
		// Full lives: only the free booster is notified, at an id from 50 up.
		Assert.Single( ELANManager.currentNotificationIDs );
		Assert.True( ELANManager.currentNotificationIDs[0] >= 50 );
		TimeRunsOut();
		Assert.Equal( P.Continue, Panel );
		Assert.Equal( "4", Pref( "lives" ) );
		Assert.Contains( 2, ELANManager.currentNotificationIDs );
		Assert.StartsWith( "id:0,delaytype:1,delay:5,date:", Pref( "notification_1" ) );
		Run( Continue, "wait 90", LetsGo, "wait 90" );
		TimeRunsOut();
		Assert.Equal( "3", Pref( "lives" ) );
		Assert.Equal( new int[] { 3 }, ELANManager.currentNotificationIDs.FindAll( id => id < 10 ) );
		Expire( 1 );
		Run( "wait 90" );
		Assert.Equal( "4", Pref( "lives" ) );
		Assert.Equal( "", Pref( "notification_1" ) );
	}

	// A shown or expired ad is not shown again: the next show, before a new ad loads, requests one.
	[Fact]
	public void AShownOrExpiredAdIsNotShownAgainBeforeTheNextLoads()
	{
		Start( false, true );
		AdManagerScript.Instance.showInterstitial();
		AdManagerScript.Instance.showInterstitial();
		Assert.Equal( 1, Count( "MoPub.showInterstitialAd" ) );
		AdManagerScript.Instance.showRewardedInterstitial();
		AdManagerScript.Instance.showRewardedInterstitial();
		Assert.Equal( 1, Count( "MoPub.showRewardedVideo" ) );
		Assert.Equal( 1, Count( "fb_mobile_spent_credits" ) );
		// The first ad, the one the show asks for and the one the second show asks for.
		Harness.WaitUntil( () => Count( "onInterstitialLoadedEvent" ) == 3 );
		int requests = Count( "MoPub.requestInterstitialAd" );
		MoPubManager.onInterstitialExpiredEvent();
		Assert.Equal( requests + 1, Count( "MoPub.requestInterstitialAd" ) );
		AdManagerScript.Instance.showInterstitial();
		Assert.Equal( 1, Count( "MoPub.showInterstitialAd" ) );
	}

	// The furthest refill is the one whose saved date plus its delay (5 minutes) is latest.
	[Fact]
	public void TheFurthestRefillIsItsSavedDatePlusItsDelay()
	{
		Start( true );
		Prefs.SetValue( "notification_1", CPlayerPrefs._Type.eString, "id:0,delaytype:1,delay:5,date:" + DateTime.Now.AddMinutes( -2 ) );
		Prefs.SetValue( "notification_2", CPlayerPrefs._Type.eString, "id:0,delaytype:1,delay:5,date:" + DateTime.Now.AddMinutes( -1 ) );
		DateTime furthest = DateTime.MinValue;
		CLocalNotificationManager.Instance.GetFurthestFinishedUserDataTimeForNotificationType( ref furthest );
		Assert.InRange( furthest, DateTime.Now.AddMinutes( 3.9 ), DateTime.Now.AddMinutes( 4 ) );
	}

	static object Popup( string _field ) { return Harness.Own( Game.Instance.GamePanels, _field ); }
	static int GroupQuads( object _popup ) { return ((System.Collections.Generic.List<UIQuadObject>)Harness.Own( Harness.Own( _popup, "m_PanelGroup" ), "m_Quads" )).Count; }

	// Shown again, the buy-booster panel holds one booster icon; the quit, with it shown, frees its panel's batch.
	[Fact]
	public void BuyBoostersShownAgainKeepsOneIcon_QuitFreesItsPanel()
	{
		Start( true );
		Run( Pack2, "wait 120", BoosterIcon, "wait 90" );
		object buy = Popup( "m_BuyBoosterPanel" );
		int quads = GroupQuads( buy );
		Run( "tap 1329 1611", "wait 90", BoosterIcon, "wait 90" );
		Assert.Equal( P.BuyBooster, Panel );
		Assert.Equal( quads, GroupQuads( buy ) );
		Harness.QuitFreesPanel( buy );
	}

	// The back key leaves the booster unlock for the pre-game; shown again it holds one icon; the quit frees its panel's batch.
	[Fact]
	public void BackKeyLeavesTheBoosterUnlock_ShownAgainItKeepsOneIcon_QuitFreesItsPanel()
	{
		Start( true );
		Online();
		CMetaData.Instance.FreeBooster = true;
		Run( Pack2, "wait 120", BoosterIcon, "wait 90", Price, "wait 120" );
		object unlock = Popup( "m_BoosterUnlockPanel" );
		int quads = GroupQuads( unlock );
		Run( "key Escape", "wait 120" );
		Assert.Equal( P.PreGame, Panel );
		CMetaData.Instance.FreeBooster = true;
		Main.SetState( P.BuyBooster );
		Run( "wait 90", Price, "wait 120" );
		Assert.Equal( P.BoosterUnlock, Panel );
		Assert.Equal( quads, GroupQuads( unlock ) );
		Harness.QuitFreesPanel( unlock );
	}

	// A free-life video tapped before one has loaded plays nothing; the next one watched grants one life.
	[Fact]
	public void AVideoTappedBeforeOneLoadsLeavesTheNextToGrantOneLife()
	{
		Start( true );
		CMetaData.Instance.Lives = 0;
		for(int i = 1; i <= 5; i++)
			Prefs.SetValue( "notification_" + i, CPlayerPrefs._Type.eString, "id:0,delaytype:1,delay:5,date:" + DateTime.Now );
		Run( Pack1, "wait 60", Video, "wait 90" );
		Assert.Equal( 0, Lives );
		// Online, the video is asked for again after retryTimeout (10 s).
		Harness.Online( true );
		Run( "wait 720", Pack1, "wait 60", Video, "wait 90" );
		Assert.Equal( 1, Count( "MoPub.showRewardedVideo" ) );
		Assert.Equal( 1, Lives );
	}
}
