using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The Unity scene's part: the GameObjects and components the code finds by name or whose
/// Instance it reads, with the inspector values it needs. Components start in the order they are
/// added here, so each Start finds what it reads.
/// </summary>
public static class Scene
{
	public static void Build( string _layout = null )
	{
		// Quad batches parent under this object; UIQuadManager hands out the quads.
		GameObject batcher = new GameObject( "UIQuadBatcher" );
		batcher.AddComponent<UIQuadManager>();
		batcher.AddComponent<fenrolio.UIQuadBatcher>();

		new GameObject( "SideMap" );
		new GameObject( "LoadingText" );
		new GameObject( "ChargedParticles" );

		GameObject camera2D = MakeCamera( "Camera2D" );
		GameObject camera3D = MakeCamera( "Camera3D" );

		CMetaData meta = Add<CMetaData>();
		meta.m_MaxLives = 5;
		meta.m_LinesForBronzeStar = 1;
		meta.m_LinesForSilverStar = 4;
		meta.m_LinesForGoldStar = 12;
		// The side map with the friends' pictures slides in while the map is dragged.
		meta.m_AllowSideMap = true;
		// GetPackTime reads this list; each pack gets the 120 s its store entry gives.
		foreach(int packId in new int[] { 1, 2, 3, 4, 5, 6 })
		{
			CLevelTime time = new CLevelTime();
			time.m_PackID = packId;
			time.m_Time = 120.0f;
			meta.m_LevelTimerOverride.m_LevelTimes.Add( time );
		}

		CLocalization localization = Add<CLocalization>();
		AddLanguage( localization, SystemLanguage.English, "en" );
		AddLanguage( localization, SystemLanguage.French, "fr" );
		AddLanguage( localization, SystemLanguage.German, "de" );
		AddLanguage( localization, SystemLanguage.Italian, "it" );
		AddLanguage( localization, SystemLanguage.Spanish, "es" );
		AddLanguage( localization, SystemLanguage.Norwegian, "nb" );
		AddLanguage( localization, SystemLanguage.Swedish, "sv" );

		// One "NAME<tab>English text[<tab>French text]" a line.
		CLocalizedStrings strings = Add<CLocalizedStrings>();
		foreach(string line in File.ReadAllLines( Path.Combine( AppContext.BaseDirectory, "strings.txt" ) ))
		{
			string[] column = line.Split( '\t' );
			CLocalizedStrings.CTextString text = new CLocalizedStrings.CTextString();
			text.m_StringName = column[0];
			text.m_DefaultText = column[1];
			if(column.Length > 2)
			{
				CLocalizedStrings.CLocalisedText french = new CLocalizedStrings.CLocalisedText();
				french.m_Language = SystemLanguage.French;
				french.m_DefaultText = column[2];
				text.m_Strings.Add( french );
			}
			strings.m_Strings.Add( text );
		}

		fenrolio.CAtlasManager atlas = Add<fenrolio.CAtlasManager>();
		fenrolio.CAtlasManager.AtlasData atlasData = new fenrolio.CAtlasManager.AtlasData();
		atlasData.m_AtlasData = (TextAsset)Resources.Load( "atlas/atlas", typeof(TextAsset) );
		atlasData.m_BaseFolder = "atlas/";
		atlas.m_AtlasData.Add( atlasData );

		CFontManager fonts = Add<CFontManager>();
		AddFont( fonts, "128BerlinSansFB" );
		AddFont( fonts, "72TartineBlack" );

		Add<CAudioManager>();
		Add<CGame_Controller>();

		// The map scrolls up and down only, following the finger (a drag down shows the packs
		// above); damping ends the coasting after a release.
		CSwiper swiper = Add<CSwiper>();
		swiper.m_LockX = true;
		swiper.m_Invert = true;
		swiper.m_InertiaDamping = 1.0f;

		// One device entry, chosen by m_ForceID: the portrait design at scale 1.
		CScreenOffsetChanger screen = Add<CScreenOffsetChanger>();
		CScreenOffsetChanger.CDevice device = new CScreenOffsetChanger.CDevice();
		device.m_Description = "Portrait 1536x2048";
		device.m_DeviceOverrideScale = 1.0f;
		screen.m_DeviceOffsets.Add( device );
		screen.m_ForceID = 0;
		Add<CLocalNotificationManager>();
		Add<NetworkTest>();

		// Game's Start reads CMetaData.Instance; CParse's Start logs through Util.Log, which reads
		// Game.Instance. The design is portrait 1536x2048; CheckOrientation sizes the 2D camera
		// from it.
		GameObject gameObject = new GameObject( "Game" );
		Game game = gameObject.AddComponent<Game>();
		game.m_Camera2D = camera2D;
		game.m_Camera3D = camera3D;
		game.m_fDesignedWidth = 1536f;
		game.m_fDesignedHeight = 2048f;

		// Packs 1-3 come embedded in Resources/data: the pack-update check starts after them.
		Add<CParse>().m_SkipPacksToCheck = 3;
		// Facebook on, and the friends' pictures loaded once they are known.
		CFacebookMain facebook = Add<CFacebookMain>();
		facebook.DisableFacebook = false;
		facebook.m_LoadFriendsImages = true;
		Add<CUnibillMain>();
		Add<AdManagerScript>();
		Add<GCMInspector>();
		// The object native iOS push code sends GetFacebookBeatenMessage to.
		Add<iOSPushNotifications>();
		Add<ADX>();

		// The PSD layout viewer, given a layout's Resources path such as "psd/layout": its Start
		// builds the layers as quads, which CQuadBatch places by Game's design size.
		if(_layout != null)
		{
			fenrolio.CPSDViewer.CPSDDataFile file = new fenrolio.CPSDViewer.CPSDDataFile();
			file.m_AtlasData = (TextAsset)Resources.Load( _layout, typeof(TextAsset) );
			file.m_BaseFolder = _layout.Substring( 0, _layout.LastIndexOf( '/' ) + 1 );
			Add<fenrolio.CPSDViewer>().m_PSDData.Add( file );
		}
	}

	static T Add<T>() where T : MonoBehaviour
	{
		return new GameObject( typeof(T).Name ).AddComponent<T>();
	}

	/// <summary>
	/// Quads sit around the origin with z from about -410 to 5, so an orthographic camera at z -500
	/// sees them all and its 1000-unit hit ray reaches each.
	/// </summary>
	static GameObject MakeCamera( string _name )
	{
		GameObject gameObject = new GameObject( _name );
		Camera camera = gameObject.AddComponent<Camera>();
		camera.orthographic = true;
		gameObject.transform.position = new Vector3( 0.0f, 0.0f, -500.0f );
		return gameObject;
	}

	static void AddLanguage( CLocalization _localization, SystemLanguage _language, string _code )
	{
		CLocalization.CLanguages language = new CLocalization.CLanguages();
		language.m_Language = _language;
		language.m_Abbreviation = _code;
		_localization.m_Languages.Add( language );
	}

	/// <summary>
	/// CLargeBitmapFont finds the image by swapping "fontdata" for "fontImage" in this path.
	/// </summary>
	static void AddFont( CFontManager _fonts, string _name )
	{
		CFontManager.CFontData font = new CFontManager.CFontData();
		font.m_Name = _name;
		font.m_FontXmlFile = (TextAsset)Resources.Load( "fonts/" + _name + "_fontdata", typeof(TextAsset) );
		font.m_BaseFolder = "fonts/";
		_fonts.m_Fonts.Add( font );
	}
}
