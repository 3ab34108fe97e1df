using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Parse;
using UnityEngine;
using Xunit;

// The jobs that start once NetworkTest sees the network. The internet is a proxy on 127.0.0.1 answering
// 200 with a PNG (as .ci/proxy.py); offline, a port where nothing listens: no outside address is called.
public class OnlineTests : IDisposable
{
	static TcpListener s_Internet;
	static readonly byte[] s_Png = Convert.FromBase64String( "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAADklEQVR4nGP4DwYMEAoAU7oL9ZisIGcAAAAASUVORK5CYII=" );

	static void Proxy( bool _online )
	{
		if(s_Internet == null)
		{
			s_Internet = new TcpListener( IPAddress.Loopback, 0 );
			s_Internet.Start();
			new Thread( () => { while(true) using(TcpClient client = s_Internet.AcceptTcpClient()) {
				NetworkStream stream = client.GetStream();
				for(StreamReader reader = new StreamReader( stream ); !string.IsNullOrEmpty( reader.ReadLine() ); ) { }
				stream.Write( System.Text.Encoding.ASCII.GetBytes( "HTTP/1.1 200 OK\r\nContent-Length: " + s_Png.Length + "\r\nConnection: close\r\n\r\n" ) );
				stream.Write( s_Png );
			} } ) { IsBackground = true }.Start();
		}
		HttpClient.DefaultProxy = new WebProxy( "http://127.0.0.1:" + (_online ? ((IPEndPoint)s_Internet.LocalEndpoint).Port : 9) );
	}

	public void Dispose()
	{
		Proxy( false );
		FacebookUser( null, null );
	}

	static void FacebookUser( string _id, string _name ) { Environment.SetEnvironmentVariable( "FB_USER_ID", _id ); Environment.SetEnvironmentVariable( "FB_USER_NAME", _name ); }

	static string Player( string _silver ) { return Harness.NewDevice( _silver ); }

	static void WaitUntil( Func<bool> _done )
	{
		for(DateTime end = DateTime.Now.AddSeconds( 4 ); DateTime.Now < end && !_done(); Thread.Sleep( 2 )) Run( "wait 2" );
		Assert.True( _done() );
	}

	static void StartOnline( string _dataPath )
	{
		Proxy( true );
		Harness.Start( 30, _dataPath );
		WaitUntil( () => NetworkTest.Instance.DoWeHaveInternetAccess && CFacebookMain.Instance.FaceBook.IsInitialised );
	}

	static void LogInToFacebook()
	{
		Run( "wait 30", "tap 1235 1964" );
		WaitUntil( () => CParse.Instance.SuccessfullLogin && CParse.Instance.UserData.FacebookID == FB.UserId );
	}

	// This start's only: a task of the test before may log one after the start.
	static bool LoggedInAfterSignUp( int _times )
	{
		lock(Harness.Lines)
			return Harness.Lines.SkipWhile( l => l != "User registration was successful!" ).Count( l => l == "ProcessParseAuthLogin | Login Success" ) == _times;
	}

	static void Run( params string[] _commands ) { Harness.Run( _commands ); }
	static bool Logged( string _text ) { return Harness.Logged( _text ); }
	static object Own( object _of, string _field ) { return _of.GetType().GetField( _field, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( _of ); }

	static void Tap( UIQuadObject _quad )
	{
		Vector3 at = _quad.m_RenderBounds.center + _quad.QuadBatch.ObjectPtr.transform.position;
		Run( "tap " + (at.x + 768) + " " + (at.y + 1024), "wait 4" );
	}

	[Fact]
	public void NetworkTestIsOnlineThroughTheProxyAndOfflineWithoutIt()
	{
		Proxy( false );
		Harness.Start( 300, Player( "1" ) );
		Run( "tap 1235 1964", "wait 30", "tap 576 1344", "wait 30" );
		Assert.False( NetworkTest.Instance.DoWeHaveInternetAccess || FB.IsLoggedIn || Logged( "We have Internet" ) );
		Assert.Equal( CGame_Panels._PanelType.MissingPackData, Game.Instance.GamePanels.CurrentPanel );
		Assert.Equal( "Go online to get more packs.", ((CLargeBitmapFont)Own( Own( Game.Instance.GamePanels, "m_MoreStarsNeeded" ), "m_Description1" )).m_TextString );

		StartOnline( Player( "1" ) );
		Assert.True( Logged( "We have Internet Connection" ) );
	}

	[Fact]
	public void TheDeviceSignsItselfUpAndAFirstFacebookLogInWritesTheUserToParse()
	{
		FacebookUser( "100000000000042", "Nora Newman" );
		StartOnline( Player( "1" ) );
		WaitUntil( () => LoggedInAfterSignUp( 1 ) );
		Assert.True( Guid.TryParse( ParseUser.CurrentUser.Username, out Guid _ ) );
		Assert.InRange( ParseUser.CurrentUser.Get<string>( "name" ).Length, 8, 12 );

		LogInToFacebook();
		ParseUser saved = null;
		WaitUntil( () => (saved = ParseUser.Query.WhereEqualTo( "facebookId", "100000000000042" ).FindAsync().Result.FirstOrDefault()) != null );
		Assert.Equal( "Nora|Newman|Nora Newman", saved.Get<string>( "first_name" ) + "|" + saved.Get<string>( "last_name" ) + "|" + saved.Get<string>( "name" ) );
	}

	[Fact]
	public void ASignUpWithATakenNameLogsInWithTheDeviceIdInstead()
	{
		StartOnline( Player( "1" ) );
		WaitUntil( () => LoggedInAfterSignUp( 1 ) );
		string taken = ParseUser.CurrentUser.Username;
		CParse.Instance.GetType().GetMethod( "SignUp", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( CParse.Instance, new object[] { taken, taken, "again" } );
		WaitUntil( () => LoggedInAfterSignUp( 2 ) );
		Assert.True( Logged( "Error code: UsernameTaken" ) );
		Assert.Equal( taken, ParseUser.CurrentUser.Username );
	}

	[Fact]
	public void AGoldRunIsSavedToParseTellsTheBeatenPlayersAndIsReadBackOnTheNextStart()
	{
		string device = Player( "1" );
		StartOnline( device );
		LogInToFacebook();
		Run( "wait 30", "tap 960 432" );
		WaitUntil( () => Game.Instance.Main.FriendAboveYou != null );
		// PreGame sends these queries in one frame and their callbacks share CParse.m_ObjectData, so
		// they can mix each other's rows; sent again one at a time, the lists are as Parse holds them.
		CParse.Instance.LoadWorldBestForPack( 1 );
		WaitUntil( () => CParse.Instance.WorldBestScoresLoaded );
		CParse.Instance.LoadFastestTimesForPack( false, 1 );
		WaitUntil( () => CParse.Instance.FriendsBestTimesLoaded );
		Assert.Equal( "Zoe Quick,Alice Walker,Ben Carter", string.Join( ",", CParse.Instance.WorldsBest.Select( p => p.Name ) ) );
		Assert.Equal( "Alice Walker,Ben Carter", string.Join( ",", CParse.Instance.FastestFriends.Select( p => p.Name ) ) );

		Run( "wait 60", "tap 768 908", "wait 30" );
		for(int i = 0; i < 80 && Game.Instance.Main.PanelType == CGame_Panels._PanelType.None; i++)
		{
			CGrid.CImage cell = Game.Instance.Main.Grid.GetActualPictureData();
			Tap( cell != null ? cell.Picture : Game.Instance.Main.NextButton );
		}
		Assert.True( Logged( "notifyOvertakenPlayers: playerName=Local Player, packID=1, packName=Pack 1, friends=[100000000000002, 100000000000003]" ) );
		Assert.True( Logged( "friends=[100000000000099, 100000000000002, 100000000000003]" ) );
		WaitUntil( () => ParseObject.GetQuery( "Performance" ).WhereEqualTo( "facebookId", FB.UserId ).WhereEqualTo( "lines", 12 ).CountAsync().Result == 1 );
		Assert.Contains( 1, ParseUser.Query.WhereEqualTo( "facebookId", FB.UserId ).FindAsync().Result.First().Get<List<int>>( "goldPacks" ) );

		Harness.Start( 30, device );
		Assert.Equal( "Local Player", CParse.Instance.UserData.Name );
		Assert.True( CParse.Instance.UserData.DoWeHaveGoldPack( 1 ) );
	}

	[Fact]
	public void APackMissingOnTheDeviceIsDownloadedFromParseAndPlayed()
	{
		StartOnline( Player( "1,2,3,5,6,1001,1002,1003,1005" ) );
		WaitUntil( () => Logged( "Finished downloading new pack: 1004" ) );
		Assert.Contains( "count=\"30\"", File.ReadAllText( Path.Combine( Harness.DataPath, "packs/4.xml" ) ) );
		Assert.False( File.Exists( Path.Combine( Harness.DataPath, "packs/1004.xml" ) ) );

		Run( "drag 768 400 768 1646 40", "wait 120", "tap 593 1810", "wait 60", "tap 768 908", "wait 30" );
		Assert.True( Logged( "Missing Embedded Picture Pack: 4" ) );
		Assert.Equal( CGame_Panels._PanelType.None, Game.Instance.Main.PanelType );

		Run( "wait 3600" );
		WaitUntil( () => File.Exists( Path.Combine( Harness.DataPath, "store.xml" ) ) );
	}

	// Packs 5, 6, 4, 7 come down (1-3 are embedded); then the map opens pack 5.
	[Fact]
	public void TheRefreshDownloadsTheMissingPacksWhileTheUpdatePanelCountsThem()
	{
		StartOnline( Player( "1,2,3" ) );
		Run( "tap 900 1964" );
		WaitUntil( () => ((CLargeBitmapFont)Own( Game.Instance.GamePanels.UpdatePanel, "m_TotalPicturePacks" )).m_TextString == "3 / 4 Packs Downloaded" );
		WaitUntil( () => CParse.Instance.m_CheckPicturePacksEverySeconds == 60 );
		Run( "wait 60", "tap 576 1344", "wait 30" );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Game.Instance.Main.PanelType );
	}

	[Fact]
	public void APushMessageFillsTheBeatenMessageAndTheMapOpensItsPack()
	{
		Harness.Start( 300, Player( "1" ) );
		Run( "send GCMInspector GetFacebookBeatenMessage content_text=Alice beat you, pack_id=99", "pause", "resume", "wait 30" );
		Assert.Equal( CGame_Panels._PanelType.Map, Game.Instance.Main.PanelType );
		Run( "send GCMInspector GetFacebookBeatenMessage content_text=Alice beat you, pack_id=2", "pause", "resume", "wait 30" );
		Assert.Equal( "Alice beat you", Game.Instance.m_BeatenMessage.m_Message );
		Assert.Equal( 2, Game.Instance.Main.m_Map.SelectedPack.m_PackID );
		Assert.Equal( CGame_Panels._PanelType.PreGame, Game.Instance.Main.PanelType );

		Run( "key Escape", "wait 60", "send iOSPushNotifications GetFacebookBeatenMessage content_text=Ben beat you,pack_id=1", "pause", "resume", "wait 30" );
		Assert.Equal( "Ben beat you", Game.Instance.m_BeatenMessage.m_Message );
		Assert.Equal( 1, Game.Instance.Main.m_Map.SelectedPack.m_PackID );
	}

	[Fact]
	public void FacebookLogsInAndHandsOnTheFriendsAndTheirPictures()
	{
		StartOnline( Player( "1" ) );
		LogInToFacebook();
		CFacebook facebook = CFacebookMain.Instance.FaceBook;
		Assert.Equal( "Local Player", facebook.Username );
		Assert.Equal( 4, facebook.FriendCount );
		WaitUntil( () => facebook.UserTexture != null && facebook.FriendData.All( f => f.FacebookImage != null ) );
		WaitUntil( () => CParse.Instance.FriendData.Count == 2 );
		Assert.Equal( "Alice Walker,Ben Carter", string.Join( ",", CParse.Instance.FriendData.Select( f => f.Name ).OrderBy( n => n ) ) );
	}

	[Fact]
	public void DraggingTheMapSlidesTheSideMapInWithTheFriendsAtTheirLevelsAndReleasingSlidesItOut()
	{
		StartOnline( Player( "1" ) );
		LogInToFacebook();
		WaitUntil( () => CParse.Instance.FriendData.Count == 2 );
		Transform strip = GameObject.Find( "SideMap" ).transform;
		Run( "wait 90", "drag 768 1000 768 1040 30" );
		Assert.Equal( 600f, strip.position.x );
		Run( "drag 768 600 768 1400 30" );
		Assert.Equal( 305f, strip.position.x );
		object sideMap = Own( Game.Instance.Main.m_Map, "m_EdgeStalk" );
		Assert.Equal( "1,2", string.Join( ",", ((List<CEdgeStalkFriend>)Own( sideMap, "m_FriendPictures" )).Select( f => f.m_LevelPosition ).OrderBy( l => l ) ) );
		Run( "wait 30" );
		Assert.Equal( 600f, strip.position.x );
	}
}
