using System.Reflection;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartGoesThroughTheTitleToTheMapWithItsPacks()
	{
		Harness.Start( 300 );
		Assert.True( Harness.Logged( "Set State: TitleScreen" ) );
		Assert.True( Harness.Logged( "Set State: MainGame" ) );
		Assert.True( Harness.Logged( "Show Map" ) );
		Assert.True( Harness.Logged( "Buttons: 25" ) );
		Assert.False( Harness.Logged( "Exception" ) );
	}

	// The title step hides the loading text, and goes on once it is hidden; the graphics wait for
	// the atlas manager instead of throwing without it.
	[Fact]
	public void TheTitleStepAndTheGraphicsWaitForWhatTheyNeed()
	{
		Harness.Start( 300 );
		UnityEngine.GameObject text = new UnityEngine.GameObject( "LoadingText" );
		Game_Title title = new Game_Title();
		title.FixedUpdate();
		title.FixedUpdate();
		Assert.False( text.activeSelf );

		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
		fenrolio.CAtlasManager atlas = fenrolio.CAtlasManager.Instance;
		typeof( Game ).GetField( "m_InitialisedGameGraphics", flags ).SetValue( Game.Instance, false );
		fenrolio.CAtlasManager.Instance = null;
		try { typeof( Game ).GetMethod( "InitialiseGraphics", flags ).Invoke( Game.Instance, null ); }
		finally { fenrolio.CAtlasManager.Instance = atlas; }
		Assert.False( (bool)Harness.Own( Game.Instance, "m_InitialisedGameGraphics" ) );
	}
}
