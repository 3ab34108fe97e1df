using UnityEngine;
using Xunit;

public class QuadTests
{
	// A quad that the game places from an atlas image is hit by a tap on it and missed beside it,
	// through the 2D camera, CGame_Controller, CQuadBatch and UIQuadBatcher.
	[Fact]
	public void ATapOnAnAtlasQuadIsWithinItsAreaAndATapBesideItIsNot()
	{
		Harness.Start( 120 );
		UIQuadObject quad = Util.BuildQuad( "music_on.png", -30.0f, null, new Vector3( 300.0f, 1500.0f, 0.0f ), enums._ORIGIN.Center );
		Harness.Run( "wait 2", "tap 300 548" );
		Assert.True( quad.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) );
		Harness.Run( "tap 400 548" );
		Assert.False( quad.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) );
		Harness.Run( "tap 300 548" );
		quad.Hide();
		Assert.False( quad.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) );
	}
}
