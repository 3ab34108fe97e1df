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
}
