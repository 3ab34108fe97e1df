using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class FontTests
{
	static CLargeBitmapFont Font( float _scale, float _padding, float _wrapwidth )
	{
		CLargeBitmapFont font = new CLargeBitmapFont();
		font.Reference( CFontManager.Instance.Find( "72TartineBlack" ) );
		font.SetDetails( " ", new Vector2( 768.0f, 240.0f ), _scale, _padding, CLargeBitmapFont._Alignment.CENTER, -306.0f );
		font.m_MaxWordWrapWidth = _wrapwidth;
		return font;
	}

	// As the pre-game title (scale 1.6, wrap 800): a word that alone draws wider than the wrap
	// width goes whole to its own line after the break. As the log-in text (wrap 440): a word
	// longer than the wrap width leaves the wrap width the font was given.
	[Fact]
	public void WrappedTextKeepsALongWordWholeOnItsLineAndTheWrapWidthItWasGiven()
	{
		Harness.Start( 5 );
		CLargeBitmapFont title = Font( 1.6f, 0.0f, 800.0f );
		title.Text( "Pack Wonderlandtrip" );
		Assert.Equal( new[] { "Pack", "Wonderlandtrip" }, title.Strings.ConvertAll( s => s.m_Text ) );
		title.Text( "Wonderlandtrip Pack" );
		Assert.Equal( new[] { "Wonderlandtrip", "Pack" }, title.Strings.ConvertAll( s => s.m_Text ) );
		Assert.False( Harness.Logged( "Failed String" ) );

		CLargeBitmapFont login = Font( 0.85f, 1.0f, 440.0f );
		login.Text( "Loginwithfacebooktosave your progress" );
		Assert.Equal( 440.0f, login.m_MaxWordWrapWidth );
	}

	// The font file is read alike on a device whose culture writes 0,5; a font whose image is
	// missing (only logged) still lays its text out; a letter takes the scale it is given, and the
	// font the material it is given.
	[Fact]
	public void AFontLoadsInAnyCultureAndLaysOutWithoutItsImage()
	{
		Harness.Start( 5 );
		CultureInfo culture = CultureInfo.CurrentCulture;
		CLargeBitmapFont font = new CLargeBitmapFont();
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo( "de-DE" );
			font.InitialiseFromXml( "fonts/72TartineBlack_fontdata" );
		}
		finally { CultureInfo.CurrentCulture = culture; }
		Assert.Equal( 0.0703125f, font.m_LetterData[2].Left );

		// Resources.Load reads a rooted path as it is: the font file without its image sits in the
		// run's data folder.
		File.Copy( Path.Combine( System.AppContext.BaseDirectory, "Resources", "fonts", "72TartineBlack_fontdata.xml" ), Path.Combine( Harness.DataPath, "plain_fontdata.xml" ) );
		CLargeBitmapFont plain = new CLargeBitmapFont();
		plain.InitialiseFromXml( Path.Combine( Harness.DataPath, "plain_fontdata" ) );
		Assert.True( Harness.Logged( "Missing Font Graphic" ) );
		plain.SetDetails( "Pack 2", new Vector2( 768.0f, 240.0f ), 1.0f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f );
		Assert.Equal( "Pack 2", plain.Strings[0].m_Text );

		font.SetDetails( "Go", new Vector2( 768.0f, 240.0f ), 1.0f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -306.0f );
		font.LetterScaleOverride( 1, 0.5f );
		Assert.Equal( 0.5f, font.GetLetterQuad( 1 ).GlobalScale );
		Material material = new Material( Shader.Find( "Custom/UIShader" ) );
		font.SetMaterial( material, "fonts/72TartineBlack_fontImage" );
		Assert.Same( material, font.MaterialPtr );
	}
}
