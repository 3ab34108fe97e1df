using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MiscTests
{
	static T Component<T>() where T : Component
	{
		return GameObject.Find( typeof(T).Name ).GetComponent<T>();
	}

	/// <summary>Runs _run on a device whose language and country are _culture's.</summary>
	static void InCulture( string _culture, Action _run )
	{
		CultureInfo ui = CultureInfo.CurrentUICulture;
		try
		{
			CultureInfo.CurrentUICulture = new CultureInfo( _culture );
			_run();
		}
		finally { CultureInfo.CurrentUICulture = ui; }
	}

	// A French device: the pack only in English is left off the map, pack 2 carries its French
	// title, and strings with French text give it.
	[Fact]
	public void AFrenchDeviceGetsFrenchTitlesAndTextsAndOnlyThePacksAvailableInFrench()
	{
		InCulture( "fr-FR", () => Harness.Start( 300 ) );
		Assert.True( Harness.Logged( "Current Language: French" ) );
		Assert.True( Harness.Logged( "Buttons: 24" ) );
		Assert.Null( CParse.Instance.FindPack( 6 ) );
		Assert.Equal( "Paquet 2", CParse.Instance.FindPack( 2 ).GetCorrectTitleFromLanguage() );
		Assert.Contains( Game.Instance.Main.m_Map.Buttons, b => b.m_LabelText.m_TextString == "Paquet 2" );
		Assert.Equal( "Ton bonus gratuit est prêt !", CLocalizedStrings.Instance.Get( "STRING_FREE_BOOSTER1" ) );
		Assert.False( Harness.Logged( "Exception" ) );
	}

	// A forced language wins over the device's; without a German text or title the default
	// English ones are used, and the English-only pack is still left out.
	[Fact]
	public void AForcedLanguageWithoutTranslationsFallsBackToTheDefaultTexts()
	{
		Harness.Start( 0 );
		Component<CLocalization>().m_ForcedLanguage = SystemLanguage.German;
		Harness.Run( "wait 300" );
		Assert.True( Harness.Logged( "Current Language: German" ) );
		Assert.Equal( "de", CLocalization.Instance.CurrentCode );
		Assert.Null( CParse.Instance.FindPack( 6 ) );
		Assert.Equal( "Pack 2", CParse.Instance.FindPack( 2 ).GetCorrectTitleFromLanguage() );
		Assert.Equal( "Your free booster is ready!", CLocalizedStrings.Instance.Get( "STRING_FREE_BOOSTER1" ) );
		Assert.Equal( "NONE", CLocalizedStrings.Instance.Get( "STRING_NO_SUCH_TEXT" ) );
	}

	// The start's scene with a layout: its layers become quads (from a texture or the atlas) under
	// the GameObject groups of its folders.
	[Fact]
	public void TheLayoutViewerBuildsTheLayersAsQuadsInTheirGroups()
	{
		Harness.Start( 0 );
		Engine.Reset();
		Parse.ParseClient.Reset();
		Scene.Build( "psd/layout" );
		Harness.Run( "wait 60" );
		Transform root = GameObject.Find( "UIQuadBatcher" ).transform.Find( "PSD" );
		Assert.NotNull( root.Find( "menu/art" ) );
		fenrolio.CPSDViewer viewer = fenrolio.CPSDViewer.Instance;
		Assert.Equal( new Vector3( 768.0f, 1024.0f, 0.0f ), viewer.GetLayer( "menu", "play.png" ).Quad.Position );
		Assert.Equal( new Vector2( 1536.0f, 2048.0f ), viewer.GetLayer( "", "background.png" ).Quad.Size );
		Assert.NotNull( viewer.GetLayer( "menu/art", "mapbutton.png" ).Quad.QuadBatch );
		Assert.Same( viewer.GetGroup( "menu/art" ), root.Find( "menu/art" ).gameObject );
		Assert.False( Harness.Logged( "Exception" ) );
	}

	// Home locks the on-screen log, End shows the newest line, PageUp and PageDown move one line,
	// F1 turns it off; the quad batch counter and the frame timer run.
	[Fact]
	public void TheOnScreenLogScrollsWithItsKeysAndTheCountersRun()
	{
		Harness.Start( 120 );
		Logging log = Game.Instance.Log;
		Harness.Run( "key Home", "wait 30", "key End" );
		int end = (int)Harness.Own( log, "m_TextOffset" );
		Assert.Equal( ((System.Collections.IList)Harness.Own( log, "m_LogText" )).Count - 1, end );
		Harness.Run( "key PageUp" );
		Assert.Equal( end - 1, (int)Harness.Own( log, "m_TextOffset" ) );
		Harness.Run( "key PageDown", "key F1" );
		Assert.Equal( end, (int)Harness.Own( log, "m_TextOffset" ) );
		Assert.False( Game.Instance.AllowOnScreenLogging );
		Assert.True( Game.Instance.DebugInfo.m_QuadBatchesRebuiltPerFrame > 0 );
		Assert.InRange( (int)Harness.Own( Game.Instance, "m_FPS" ), 59, 60 );
		Assert.False( Harness.Logged( "Exception" ) );
	}

	// On a 1080x1920 screen with the device entry's scale at 0.9, the 2D camera takes that scale
	// and a tap on the first grid cell (design 284,602) where it now shows turns the tutorial page.
	[Fact]
	public void AnotherScreenSizeAndDeviceScaleStillMapTapsOntoTheGrid()
	{
		Harness.Start( 0 );
		Engine.Configure( 1080, 1920, Harness.DataPath );
		Component<CScreenOffsetChanger>().m_DeviceOffsets[0].m_DeviceOverrideScale = 0.9f;
		Harness.Run( "wait 300" );
		Assert.True( Harness.Logged( "Look Up Rescale Override: 0.9" ) );
		Assert.Equal( 1920.0f * 1536.0f / 1080.0f / 2.0f * 0.9f, Game.Instance.Camera2DComponent.orthographicSize, 2 );
		Assert.Equal( 1, Game.Instance.Main.Tutorial.PageID );
		Harness.Run( "tap 162 1290", "wait 2" );
		Assert.Equal( 2, Game.Instance.Main.Tutorial.PageID );
	}

	// The analytics session runs from the start and stops while paused; AdX reports the app open;
	// ad views and purchases are Facebook app events.
	[Fact]
	public void AnalyticsSessionsFollowPauseAndAdViewsAndPurchasesAreAppEvents()
	{
		// Online: the video comes from the ad server.
		Harness.Start( 300, null, true );
		Harness.WaitUntil( () => Harness.Logged( "onRewardedVideoLoadedEvent" ) );
		Assert.True( Harness.Logged( "AdXTracking.reportAppOpen" ) );
		lock(Harness.Lines) Assert.Single( Harness.Lines, l => l == "GoogleAnalyticsV4.StartSession" );
		Harness.Run( "pause" );
		Assert.True( Harness.Logged( "GoogleAnalyticsV4.StopSession" ) );
		Harness.Run( "resume" );
		lock(Harness.Lines) Assert.Equal( 2, Harness.Lines.FindAll( l => l == "GoogleAnalyticsV4.StartSession" ).Count );
		AdManagerScript.Instance.showRewardedInterstitial();
		Assert.True( Harness.Logged( "FB.AppEvents.LogEvent: fb_mobile_spent_credits" ) );
		Unibiller.TestAnswersPaid = true;
		try { Unibiller.initiatePurchase( Unibiller.AllPurchasableItems[1], string.Empty ); }
		finally { Unibiller.TestAnswersPaid = false; }
		Assert.True( Harness.Logged( "FB.AppEvents.LogPurchase" ) );
	}

	// Ten days after the install date in prefs the 1- and 7-day retention flags are set once.
	[Fact]
	public void TheInstallDateSetsTheRetentionFlagsItHasReachedOnce()
	{
		Harness.Start( 0 );
		PlayerPrefs.SetString( "installdata", DateTime.Now.AddDays( -10 ).ToString() );
		PlayerPrefs.SetString( "installdatacounter", "0" );
		Harness.Run( "wait 5" );
		Assert.True( Harness.Logged( "FlurryUIManager.m_Trigger1DRetention: True" ) );
		Assert.True( Harness.Logged( "FlurryUIManager.m_Trigger7DRetention: True" ) );
		Assert.False( Harness.Logged( "m_Trigger28DRetention" ) );
		Assert.Equal( "2", PlayerPrefs.GetString( "installdatacounter" ) );
	}

	// AtlasGraphicImage takes the atlas image at an index and ignores one out of range; HotSpot
	// flips areas to a bottom-left origin; CLinear interpolates its keys and loops.
	[Fact]
	public void TheImagePickerHotSpotAndLinearTrackDoWhatTheySay()
	{
		Harness.Start( 5 );
		AtlasGraphicImage image = new GameObject( "image" ).AddComponent<AtlasGraphicImage>();
		image.UpdateData( 1 );
		Assert.Equal( fenrolio.CAtlasManager.Instance.Filenames[1], image.ImageData.Filename );
		image.UpdateData( -1 );
		Assert.Equal( fenrolio.CAtlasManager.Instance.Filenames[1], image.ImageData.Filename );

		HotSpot rect = new HotSpot();
		rect.AddArea( new Rect( 100, 200, 50, 100 ), false );
		Assert.True( rect.Check( 120, 2048 - 250, false ) );
		Assert.False( rect.Check( 120, 250, false ) );
		HotSpot circle = new HotSpot();
		circle.AddCircle( 500, 100, 40 );
		Assert.True( circle.Check( 530, 1948, false ) );
		Assert.False( circle.Check( 500, 100, false ) );

		Graph.CLinear track = new Graph.CLinear();
		track.Add( new Vector4( 0, 0, 0, 0 ), 0 );
		track.Add( new Vector4( 10, 0, 0, 0 ), 0.5 );
		track.Add( new Vector4( 20, 0, 0, 0 ), 2 );
		track.CalculatePercentages();
		Vector4 value = Vector4.zero;
		track.Update( 1.25f, ref value );
		Assert.Equal( 15.0f, value.x, 3 );
		Assert.Equal( 1, track.CurrentKeyID() );
		track.Update( 1.0f, ref value );
		Assert.Equal( 0.0f, value.x, 3 );
		Assert.Equal( 0.0, track.TimeThroughAnim );
	}

	// A US device leaves out the pictures marked "+" in the en_us column of a pack, and only those.
	[Fact]
	public void AUSDeviceLeavesOutThePicturesExcludedForTheUS()
	{
		InCulture( "en-US", () => Harness.Start( 300 ) );
		Assert.Equal( "en-us", CLocalization.Instance.CurrentCode );
		string pack = System.IO.File.ReadAllText( System.IO.Path.Combine( AppContext.BaseDirectory, "Resources/data/1.xml" ) );
		pack = new System.Text.RegularExpressions.Regex( "en_us=\"\"" ).Replace( pack, "en_us=\"+\"", 5 );
		System.IO.Directory.CreateDirectory( System.IO.Path.Combine( Harness.DataPath, "packs" ) );
		System.IO.File.WriteAllText( System.IO.Path.Combine( Harness.DataPath, "packs", "40.xml" ), pack );
		CParse.Instance.PackData.Clear();
		Assert.True( CParse.Instance.LoadOfflinePicturesFromDevice( 40 ) );
		Assert.Equal( 25, CParse.Instance.PackData.PictureCount );
		Assert.DoesNotContain( CParse.Instance.PackData.PictureData, p => p.Name == "Picture 5" );
	}

	// A British device is told apart by its country; a forced language missing from the list
	// keeps the device's code and initialisation ends.
	[Fact]
	public void ABritishDeviceIsFoundAndAForcedLanguageOffTheListKeepsItsCode()
	{
		InCulture( "en-GB", () =>
		{
			Harness.Start( 0 );
			Component<CLocalization>().m_ForcedLanguage = SystemLanguage.Japanese;
			Harness.Run( "wait 300" );
		} );
		Assert.True( Harness.Logged( "[ ACTUALSYSTEMLANGUAGE ] : UK English" ) );
		Assert.Equal( "Japanese", CLocalization.Instance.CurrentLanguage );
		Assert.Equal( "en", CLocalization.Instance.CurrentCode );
		Assert.False( Harness.Logged( "Exception" ) );
	}

	// OnGUI's layout pass draws nothing, so the counters are kept for the repaint pass, which
	// shows them and starts them again.
	[Fact]
	public void TheDebugCountersResetOnlyAfterTheRepaintPass()
	{
		Harness.Start( 5 );
		CDebug debug = Game.Instance.DebugInfo;
		debug.m_QuadBatchesRebuiltPerFrame = 3;
		PropertyInfo current = typeof( Event ).GetProperty( "current" );
		current.SetValue( null, new Event { type = EventType.Layout } );
		debug.Render();
		Assert.Equal( 3, debug.m_QuadBatchesRebuiltPerFrame );
		current.SetValue( null, new Event { type = EventType.Repaint } );
		debug.Render();
		current.SetValue( null, null );
		Assert.Equal( 0, debug.m_QuadBatchesRebuiltPerFrame );
	}

	// A layout in the run's data folder (Resources.Load reads a rooted path as it is), built as
	// the start builds psd/layout, with the atlas files given from that folder too.
	static fenrolio.CPSDViewer Layout( string _layers, params string[] _atlases )
	{
		Engine.Reset();
		Parse.ParseClient.Reset();
		string layout = System.IO.Path.Combine( Harness.DataPath, "layout" );
		System.IO.File.WriteAllText( layout + ".xml", "<Root><Data><Sheet Width=\"1536\" Height=\"2048\"/><Layers Count=\"2\"/></Data><LayerData>" + _layers + "</LayerData></Root>" );
		Scene.Build( layout );
		foreach(string atlas in _atlases)
		{
			fenrolio.CAtlasManager.AtlasData data = new fenrolio.CAtlasManager.AtlasData();
			data.m_AtlasData = (TextAsset)Resources.Load( System.IO.Path.Combine( Harness.DataPath, atlas ), typeof(TextAsset) );
			data.m_BaseFolder = Harness.DataPath + "/";
			Component<fenrolio.CAtlasManager>().m_AtlasData.Add( data );
		}
		Harness.Run( "wait 60" );
		return fenrolio.CPSDViewer.Instance;
	}

	static void Validate( MonoBehaviour _component )
	{
		_component.GetType().GetMethod( "OnValidate", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( _component, null );
	}

	// A layer that neither the atlas nor a Filename gives a picture has no quad: its group and the
	// layer itself are shown and hidden past it. Reloads on validate (as the editor's inspector
	// does) replace the PSD groups and the atlas's sheets instead of adding to them, and the
	// viewer's materials go with it.
	[Fact]
	public void TheLayoutViewerPassesOverLayersWithoutQuadsAndReloadsInPlace()
	{
		Harness.Start( 0 );
		fenrolio.CPSDViewer viewer = Layout( "<GroupStart Name=\"menu\"><Layer Name=\"play\" X=\"568\" Y=\"924\" Width=\"400\" Height=\"200\" Opacity=\"100\" Filename=\"psd/play\"/><Layer Name=\"ghost\" X=\"0\" Y=\"0\" Width=\"10\" Height=\"10\" Opacity=\"100\"/></GroupStart>" );
		Assert.Null( viewer.GetLayer( "menu", "ghost.png" ).Quad );
		viewer.EnableGroup( "menu", false );
		Assert.Equal( 0.0f, viewer.GetLayer( "menu", "play.png" ).Quad.Alpha );
		viewer.EnableLayer( "menu", "ghost.png", true );

		GameObject root = viewer.GetGroup( "menu" ).transform.parent.gameObject;
		fenrolio.CAtlasManager atlas = fenrolio.CAtlasManager.Instance;
		int images = atlas.Filenames.Count;
		viewer.UpdateOnValidate = true;
		atlas.UpdateOnValidate = true;
		Validate( viewer );
		Validate( atlas );
		Assert.True( root == null );
		Assert.Same( GameObject.Find( "UIQuadBatcher" ).transform.Find( "PSD/menu" ).gameObject, viewer.GetGroup( "menu" ) );
		Assert.Equal( images, atlas.Filenames.Count );

		Material material = viewer.GetLayer( "menu", "play.png" ).Quad.MaterialPtr;
		UnityEngine.Object.Destroy( viewer.gameObject );
		Assert.True( material == null );
	}

	// Layers from two atlas sheets whose texture names nest (nest2 holds nest) each draw with
	// their own sheet's material and texture.
	[Fact]
	public void TheLayoutViewerGivesEachAtlasSheetItsOwnMaterial()
	{
		Harness.Start( 0 );
		string image = "Size=\"2,2\" TrimSize=\"2,2\" TrimPos=\"0,0,2,2\" Rotated=\"0\" Position=\"0,0\" UV=\"0,0,0.5,0.5\"/></Sheet>";
		System.IO.File.WriteAllText( System.IO.Path.Combine( Harness.DataPath, "nest.xml" ), "<Settings><Sheets Count=\"2\"><Sheet Filename=\"nest2.png\" Size=\"4,4\"><Image Filename=\"nest/a.png\" " + image + "<Sheet Filename=\"nest.png\" Size=\"4,4\"><Image Filename=\"nest/b.png\" " + image + "</Sheets></Settings>" );
		foreach(string sheet in new[] { "nest2.png", "nest.png" })
			System.IO.File.Copy( System.IO.Path.Combine( AppContext.BaseDirectory, "Resources", "psd", "play.png" ), System.IO.Path.Combine( Harness.DataPath, sheet ) );
		fenrolio.CPSDViewer viewer = Layout( "<Layer Name=\"a\" X=\"0\" Y=\"0\" Width=\"2\" Height=\"2\" Opacity=\"100\" reference=\"nest/a.png\"/><Layer Name=\"b\" X=\"0\" Y=\"0\" Width=\"2\" Height=\"2\" Opacity=\"100\" reference=\"nest/b.png\"/>", "nest" );
		Assert.Equal( "nest2", viewer.GetLayer( "", "a.png" ).Quad.MaterialPtr.mainTexture.name );
		Assert.Equal( "nest", viewer.GetLayer( "", "b.png" ).Quad.MaterialPtr.mainTexture.name );
	}

	// GetValue finds the entry with that very label, as SetValue does, not an earlier one whose label holds it.
	[Fact]
	public void PrefsGetValueFindsTheWholeLabel()
	{
		Harness.Start( 1 );
		CPlayerPrefs prefs = new CPlayerPrefs();
		prefs.AddValue( "HighScore", CPlayerPrefs._Type.eString, "120", CPlayerPrefs._Overwrite.Always );
		prefs.AddValue( "Score", CPlayerPrefs._Type.eString, "80", CPlayerPrefs._Overwrite.Always );
		Assert.Equal( "80", prefs.GetValue( "Score" ).Value );
	}

	// A player at level 5 needs the packs from there on and their offset (1000 +) packs, not the first packs' ones.
	[Fact]
	public void TheNeededPackListTakesTheOffsetPacksOfTheLevelReached()
	{
		Harness.Start( 1 );
		CParse.Instance.m_CompletePackList.Clear();
		for(int id = 1; id <= 20; id++)
			CParse.Instance.m_CompletePackList.Add( new CPackData { m_PackID = id <= 10 ? id : 990 + id } );
		CMetaData.Instance.MaxLevelReached = 5;
		Assert.Equal( "6,1006,7,1007,8,1008,9,1009,10,1010", string.Join( ",", CParse.Instance.BuildNeededPackList() ) );
	}
}
