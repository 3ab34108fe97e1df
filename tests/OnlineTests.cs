/*
 * Runs the game against a network that is reachable only through Harness and checks its online
 * parts: Parse sign-up and log-in, Facebook log-in and friends, pack downloads, push messages, ad
 * retries and a dropped network. Each test makes a device directory with Player, starts it through
 * Harness (usually via StartOnline), drives it with typed commands such as "tap x y", "wait n",
 * "drag" and "send", then polls game state with WaitUntil and reads the harness log through Logged
 * or Harness.Lines. LogInToFacebook may only follow a start, since it first waits for the device's
 * own Parse log-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Parse;
using UnityEngine;
using Xunit;

// The jobs that start once NetworkTest sees the network (Harness.Online: a proxy on this machine).
public class OnlineTests : IDisposable
{
	/// <summary>
	/// xUnit disposes the class after each test, so clearing both variables here keeps one test's
	/// Facebook user from reaching the next.
	/// </summary>
	public void Dispose()
	{
		FacebookUser( null, null );
	}

	/// <summary>
	/// A null value removes the environment variable, which is how Dispose resets both.
	/// </summary>
	static void FacebookUser( string _id, string _name ) { Environment.SetEnvironmentVariable( "FB_USER_ID", _id ); Environment.SetEnvironmentVariable( "FB_USER_NAME", _name ); }

	/// <summary>
	/// Tests pass comma-separated pack ids here, such as "1,2,3", and get back the directory that
	/// Harness.Start takes.
	/// </summary>
	static string Player( string _silver ) { return Harness.NewDevice( _silver ); }

	static void WaitUntil( Func<bool> _done ) { Harness.WaitUntil( _done ); }

	/// <summary>
	/// Unlike the two-argument Harness.Start, which leaves the game offline (the first test checks
	/// this), this start passes true and then blocks until the game sees the network.
	/// </summary>
	static void StartOnline( string _dataPath )
	{
		Harness.Start( 30, _dataPath, true );
		// Facebook must be initialised before anything taps its button or reads FB.UserId.
		WaitUntil( () => NetworkTest.Instance.DoWeHaveInternetAccess && CFacebookMain.Instance.FaceBook.IsInitialised );
	}

	// After the device's own sign-up and log-in, which would otherwise end after Facebook's and load its user over it.
	static void LogInToFacebook()
	{
		// The sign-up and log-in show up as this log line, and only after it is the Facebook
		// button at 1235,1964 tapped.
		WaitUntil( () => Logged( "ProcessParseAuthLogin | Login Success" ) );
		Run( "wait 30", "tap 1235 1964" );
		// Success alone is not enough: CParse's user must also carry the Facebook id, which shows
		// that the Facebook user replaced the device's own.
		WaitUntil( () => CParse.Instance.SuccessfullLogin && CParse.Instance.UserData.FacebookID == FB.UserId );
	}

	// This start's only: a task of the test before may log one after the start.
	static bool LoggedInAfterSignUp( int _times )
	{
		// Lines before the first "User registration was successful!" are skipped; for example,
		// [Login Success, registration, Login Success] counts 1. With no registration line the
		// count is 0.
		lock(Harness.Lines)
			return Harness.Lines.SkipWhile( l => l != "User registration was successful!" ).Count( l => l == "ProcessParseAuthLogin | Login Success" ) == _times;
	}

	static void Run( params string[] _commands ) { Harness.Run( _commands ); }
	static bool Logged( string _text ) { return Harness.Logged( _text ); }
	static void Tap( UIQuadObject _quad )
	{
		// The world centre is the quad's render-bounds centre moved by its batch object's
		// position. Adding 768,1024 turns it into a screen tap, so a centre at 0,0 taps 768 1024.
		Vector3 at = _quad.m_RenderBounds.center + _quad.QuadBatch.ObjectPtr.transform.position;
		Run( "tap " + (at.x + 768) + " " + (at.y + 1024), "wait 4" );
	}

	/// <summary>
	/// The game starts without StartOnline, so NetworkTest must report no internet.
	/// </summary>
	[Fact]
	public void NetworkTestIsOnlineThroughTheProxyAndOfflineWithoutIt()
	{
		Harness.Start( 300, Player( "1" ) );
		// After the Facebook tap, 576,1344 picks a pack that this device holds no pictures for,
		// which leads to the missing-pack panel.
		Run( "tap 1235 1964", "wait 30", "tap 576 1344", "wait 30" );
		// One Assert.False over the three ORed checks fails if any one of them holds.
		Assert.False( NetworkTest.Instance.DoWeHaveInternetAccess || FB.IsLoggedIn || Logged( "We have Internet" ) );
		Assert.Equal( CGame_Panels._PanelType.MissingPackData, Game.Instance.GamePanels.CurrentPanel );
		Assert.Equal( "Go online to get more packs.", ((CLargeBitmapFont)Harness.Own( Harness.Own( Game.Instance.GamePanels, "m_MoreStarsNeeded" ), "m_Description1" )).m_TextString );

		// Player makes a new device, so this start does not resume the offline one.
		StartOnline( Player( "1" ) );
		Assert.True( Logged( "We have Internet Connection" ) );
	}

	[Fact]
	public void TheDeviceSignsItselfUpAndAFirstFacebookLogInWritesTheUserToParse()
	{
		FacebookUser( "100000000000042", "Nora Newman" );
		StartOnline( Player( "1" ) );
		WaitUntil( () => LoggedInAfterSignUp( 1 ) );
		// The device signs itself up with a GUID username and a generated name of 8 to 12
		// characters.
		Assert.True( Guid.TryParse( ParseUser.CurrentUser.Username, out Guid _ ) );
		Assert.InRange( ParseUser.CurrentUser.Get<string>( "name" ).Length, 8, 12 );

		LogInToFacebook();
		ParseUser saved = null;
		// The query is repeated until the Facebook log-in's save reaches Parse; the lambda keeps
		// the row it finds in saved.
		WaitUntil( () => (saved = ParseUser.Query.WhereEqualTo( "facebookId", "100000000000042" ).FindAsync().Result.FirstOrDefault()) != null );
		// The three fields are joined with | so a single assert shows all of them.
		Assert.Equal( "Nora|Newman|Nora Newman", saved.Get<string>( "first_name" ) + "|" + saved.Get<string>( "last_name" ) + "|" + saved.Get<string>( "name" ) );
	}

	// The device keeps its Parse user: a second start is that user, with no sign-up.
	[Fact]
	public void ASecondStartIsTheSameParseUser()
	{
		string device = Player( "1" );
		StartOnline( device );
		WaitUntil( () => LoggedInAfterSignUp( 1 ) );
		string user = ParseUser.CurrentUser.Username;
		// The same directory is started again; "Parse not logged in" must not appear during the 60
		// frames after it.
		StartOnline( device );
		Run( "wait 60" );
		Assert.False( Logged( "Parse not logged in" ) );
		Assert.Equal( user, ParseUser.CurrentUser.Username );
	}

	// Without its saved session the device signs up with its advertising id again.
	[Fact]
	public void ASignUpWithATakenNameLogsInWithTheDeviceIdInstead()
	{
		string device = Player( "1" );
		StartOnline( device );
		WaitUntil( () => LoggedInAfterSignUp( 1 ) );
		string taken = ParseUser.CurrentUser.Username;
		// With the saved session gone, the sign-up reuses the same name, gets UsernameTaken and
		// falls back to a log-in that ends as the same user.
		File.Delete( Path.Combine( device, "ParseUser.json" ) );
		StartOnline( device );
		WaitUntil( () => Logged( "ProcessParseAuthLogin | Login Success" ) );
		Assert.True( Logged( "Error code: UsernameTaken" ) );
		Assert.Equal( taken, ParseUser.CurrentUser.Username );
	}

	// Offline, Parse fails as the SDK does and so do the ad requests: AdManagerScript asks again after retryTimeout.
	[Fact]
	public void OfflineParseFailsAndTheAdsAreRequestedAgainAfterRetryTimeout()
	{
		// No device and no third argument, so Parse and the ad requests fail.
		Harness.Start( 300 );
		WaitUntil( () => Logged( "Error code: ConnectionFailed" ) && Logged( "onInterstitialFailedEvent" ) && Logged( "onRewardedVideoFailedEvent" ) );
		Assert.Null( ParseUser.CurrentUser );
		Run( "wait 600" );
		// After 600 frames each ad kind must have been requested exactly twice, the first request
		// plus one retry. The null guard skips log lines that are null.
		lock(Harness.Lines)
			Assert.Equal( "2,2", Harness.Lines.Count( l => (l ?? "").StartsWith( "MoPub.requestInterstitialAd" ) ) + "," + Harness.Lines.Count( l => (l ?? "").StartsWith( "MoPub.requestRewardedVideo" ) ) );
	}

	[Fact]
	public void AGoldRunIsSavedToParseTellsTheBeatenPlayersAndIsReadBackOnTheNextStart()
	{
		string device = Player( "1" );
		StartOnline( device );
		LogInToFacebook();
		// 960,432 on the map opens pack 1's pre-game, which sends the score queries.
		Run( "wait 30", "tap 960 432" );
		WaitUntil( () => Game.Instance.Main.FriendAboveYou != null );
		// PreGame sends these queries in one frame; their callbacks each read their own rows.
		Assert.Equal( "Zoe Quick,Alice Walker,Ben Carter", string.Join( ",", CParse.Instance.WorldsBest.Select( p => p.Name ) ) );
		Assert.Equal( "Alice Walker,Ben Carter", string.Join( ",", CParse.Instance.FastestFriends.Select( p => p.Name ) ) );

		Run( "wait 60", "tap 768 908", "wait 30" );
		// The loop is capped at 80 taps and stops once a panel appears. Each tap hits the called
		// picture's cell, or Next when the grid lacks that picture.
		for(int i = 0; i < 80 && Game.Instance.Main.PanelType == CGame_Panels._PanelType.None; i++)
		{
			CGrid.CImage cell = Game.Instance.Main.Grid.GetActualPictureData();
			Tap( cell != null ? cell.Picture : Game.Instance.Main.NextButton );
		}
		// Only friends 2 and 3 are reported as beaten; the next check shows 99 appearing in
		// another friends list.
		Assert.True( Logged( "notifyOvertakenPlayers: playerName=Local Player, packID=1, packName=Pack 1, friends=[100000000000002, 100000000000003]" ) );
		Assert.True( Logged( "friends=[100000000000099, 100000000000002, 100000000000003]" ) );
		// Polled until exactly one 12-line Performance row for this user is saved.
		WaitUntil( () => ParseObject.GetQuery( "Performance" ).WhereEqualTo( "facebookId", FB.UserId ).WhereEqualTo( "lines", 12 ).CountAsync().Result == 1 );
		Assert.Contains( 1, ParseUser.Query.WhereEqualTo( "facebookId", FB.UserId ).FindAsync().Result.First().Get<List<int>>( "goldPacks" ) );

		// A plain restart of the same device has to read the name and gold pack 1 back.
		Harness.Start( 30, device, true );
		Assert.Equal( "Local Player", CParse.Instance.UserData.Name );
		Assert.True( CParse.Instance.UserData.DoWeHaveGoldPack( 1 ) );
	}

	[Fact]
	public void APackMissingOnTheDeviceIsDownloadedFromParseAndPlayed()
	{
		// Packs 4 and 1004 are absent from the list, and 1004 is downloaded.
		StartOnline( Player( "1,2,3,5,6,1001,1002,1003,1005" ) );
		WaitUntil( () => Logged( "Finished downloading new pack: 1004" ) );
		// Pack 1004 is stored as packs/4.xml with 30 pictures, and no 1004.xml file is written.
		Assert.Contains( "count=\"30\"", File.ReadAllText( Path.Combine( Harness.DataPath, "packs/4.xml" ) ) );
		Assert.False( File.Exists( Path.Combine( Harness.DataPath, "packs/1004.xml" ) ) );

		Run( "drag 768 400 768 1646 40", "wait 120", "tap 593 1810", "wait 60", "tap 768 908", "wait 30" );
		// Pack 4 is not embedded, yet the level runs with no panel shown.
		Assert.True( Logged( "Missing Embedded Picture Pack: 4" ) );
		Assert.Equal( CGame_Panels._PanelType.None, Game.Instance.Main.PanelType );

		// store.xml only appears after a long wait.
		Run( "wait 3600" );
		WaitUntil( () => File.Exists( Path.Combine( Harness.DataPath, "store.xml" ) ) );
	}

	// Packs 5, 6, 4, 7 come down (1-3 are embedded); then the map opens pack 5.
	[Fact]
	public void TheRefreshDownloadsTheMissingPacksWhileTheUpdatePanelCountsThem()
	{
		StartOnline( Player( "1,2,3" ) );
		Run( "tap 900 1964" );
		// The update panel counts packs as they arrive; three of four downloaded is the state
		// awaited.
		WaitUntil( () => ((CLargeBitmapFont)Harness.Own( Game.Instance.GamePanels.UpdatePanel, "m_TotalPicturePacks" )).m_TextString == "3 / 4 Packs Downloaded" );
		// Once the refresh ends, the pack check interval is 60 seconds.
		WaitUntil( () => CParse.Instance.m_CheckPicturePacksEverySeconds == 60 );
		Run( "wait 60", "tap 576 1344", "wait 30" );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Game.Instance.Main.PanelType );
	}

	[Fact]
	public void APushMessageFillsTheBeatenMessageAndTheMapOpensItsPack()
	{
		Harness.Start( 300, Player( "1" ) );
		// Pack 99 does not exist, so after the resume the game stays on the map.
		Run( "send GCMReceiver OnMessage {\"content_text\":\"Alice beat you\",\"pack_id\":\"99\"}", "pause", "resume", "wait 30" );
		Assert.Equal( CGame_Panels._PanelType.Map, Game.Instance.Main.PanelType );
		// A known pack selects pack 2 and opens its pre-game with the message filled in.
		Run( "pause", "send GCMReceiver OnMessage {\"content_text\":\"Alice beat you, 12 lines = gold\",\"pack_id\":\"2\"}", "resume", "wait 30" );
		Assert.Equal( "Alice beat you, 12 lines = gold", Game.Instance.m_BeatenMessage.m_Message );
		Assert.Equal( 2, Game.Instance.Main.m_Map.SelectedPack.m_PackID );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Game.Instance.Main.PanelType );

		// The iOS path receives key=value pairs separated by commas rather than JSON.
		Run( "key Escape", "wait 60", "send iOSPushNotifications GetFacebookBeatenMessage content_text=Ben beat you: 12 = gold,pack_id=1", "pause", "resume", "wait 30" );
		Assert.Equal( "Ben beat you: 12 = gold", Game.Instance.m_BeatenMessage.m_Message );
		Assert.Equal( 1, Game.Instance.Main.m_Map.SelectedPack.m_PackID );
	}

	[Fact]
	public void FacebookLogsInAndHandsOnTheFriendsAndTheirPictures()
	{
		StartOnline( Player( "1" ) );
		LogInToFacebook();
		CFacebook facebook = CFacebookMain.Instance.FaceBook;
		Assert.Equal( "Local Player", facebook.Username );
		// Facebook lists four friends; CParse holds Parse rows for only two of them.
		Assert.Equal( 4, facebook.FriendCount );
		WaitUntil( () => facebook.UserTexture != null && facebook.FriendData.All( f => f.FacebookImage != null ) );
		WaitUntil( () => CParse.Instance.FriendData.Count == 2 );
		// The names are sorted, so the order in which the replies arrive doesn't matter.
		Assert.Equal( "Alice Walker,Ben Carter", string.Join( ",", CParse.Instance.FriendData.Select( f => f.Name ).OrderBy( n => n ) ) );
	}

	[Fact]
	public void DraggingTheMapSlidesTheSideMapInWithTheFriendsAtTheirLevelsAndReleasingSlidesItOut()
	{
		StartOnline( Player( "1" ) );
		LogInToFacebook();
		WaitUntil( () => CParse.Instance.FriendData.Count == 2 );
		Transform strip = GameObject.Find( "SideMap" ).transform;
		// A 40-pixel drag leaves the strip at rest at x 600; an 800-pixel drag slides it to 305.
		Run( "wait 90", "drag 768 1000 768 1040 30" );
		Assert.Equal( 600f, strip.position.x );
		Run( "drag 768 600 768 1400 30" );
		Assert.Equal( 305f, strip.position.x );
		object sideMap = Harness.Own( Game.Instance.Main.m_Map, "m_EdgeStalk" );
		Assert.Equal( "1,2", string.Join( ",", ((List<CEdgeStalkFriend>)Harness.Own( sideMap, "m_FriendPictures" )).Select( f => f.m_LevelPosition ).OrderBy( l => l ) ) );
		// Once the drag is released, the strip slides back out within 30 frames.
		Run( "wait 30" );
		Assert.Equal( 600f, strip.position.x );
	}

	// A friend's picture goes to the friend with that very id, not to an earlier one whose id
	// holds it.
	[Fact]
	public void AFriendsPictureGoesToThatFriendOnly()
	{
		StartOnline( Player( "1" ) );
		LogInToFacebook();
		CFacebook facebook = CFacebookMain.Instance.FaceBook;
		WaitUntil( () => facebook.FriendData.All( f => f.FacebookImage != null ) );
		// The id "00000000000003" is contained in the earlier friend id 100000000000003, so
		// matching by containment would pick that friend instead.
		CFacebook.CFriendData friend = new CFacebook.CFriendData( "00000000000003" );
		facebook.FriendData.Add( friend );
		// The flag is cleared so the wait below sees only this picture's load.
		CFacebookMain.Instance.SingleFaceBookFriendImageLoaded = false;
		CFacebookMain.Instance.LoadFriendPicture( Path.Combine( AppContext.BaseDirectory, "Resources", "psd", "play.png" ), friend.UserID );
		WaitUntil( () => CFacebookMain.Instance.SingleFaceBookFriendImageLoaded );
		Assert.NotNull( friend.FacebookImage );
	}

	// The quit, with the update panel shown by the refresh, frees its panel's batch.
	[Fact]
	public void TheQuitFreesTheShownUpdatePanel()
	{
		StartOnline( Player( "1,2,3" ) );
		Run( "tap 900 1964" );
		WaitUntil( () => Harness.Own( Game.Instance.GamePanels.UpdatePanel, "m_Panel" ) != null );
		Harness.QuitFreesPanel( Game.Instance.GamePanels.UpdatePanel );
	}

	// The device's account is named by its advertising id, which any app can read: that alone does not log in to it.
	[Fact]
	public void TheDeviceIdAloneDoesNotLogInToTheDevicesAccount()
	{
		StartOnline( Player( "1" ) );
		WaitUntil( () => LoggedInAfterSignUp( 1 ) );
		string user = ParseUser.CurrentUser.Username;
		// The password is the username itself and must fail. ContinueWith reads IsFaulted, so
		// Result does not throw the fault.
		Assert.True( ParseUser.LogInAsync( user, user ).ContinueWith( t => t.IsFaulted ).Result );
	}

	// While the network is down the score queries still end and a failed save of the packs is logged;
	// the refresh's picture queries fail and it goes on to the next pack, saving none, and once the
	// network is back it brings the packs down.
	[Fact]
	public void WhenTheNetworkDropsTheQueriesEndAFailedSaveIsLoggedAndTheRefreshGoesOn()
	{
		StartOnline( Player( "1,2,3" ) );
		LogInToFacebook();
		// From here on, requests through the harness fail until Online(true).
		Harness.Online( false );
		CParse.Instance.LoadWorldBestForPack( 1 );
		CParse.Instance.LoadFastestTimesForPack( true, 1 );
		CParse.Instance.UserData.SaveUserPackDataOnline();
		WaitUntil( () => CParse.Instance.WorldBestScoresLoaded && CParse.Instance.UserBestTimesLoaded && Logged( "User pack data save failed!" ) );
		Run( "tap 900 1964", "wait 600" );
		// Pack 7 is the refresh's last pack, so its failure shows the refresh went through every
		// pack.
		WaitUntil( () => Logged( "Picture query failed for pack: 7" ) );
		Assert.False( File.Exists( Path.Combine( Harness.DataPath, "packs/5.xml" ) ) );
		Harness.Online( true );
		// Once the network is back, the refresh downloads pack 5.
		WaitUntil( () => File.Exists( Path.Combine( Harness.DataPath, "packs/5.xml" ) ) );
	}
}
