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

	// An atlas image built at a position joins a batch of its own and is hit there; the batch
	// overload draws with the material it is given.
	[Fact]
	public void AnAtlasImageQuadIsBatchedAtItsPositionAndTheGivenMaterialIsUsed()
	{
		Harness.Start( 120 );
		UIQuadObject quad = Util.BuildQuad( fenrolio.CAtlasManager.Instance.Image( "music_on.png", false ), -30.0f, new Vector3( 300.0f, 1500.0f, 0.0f ), enums._ORIGIN.Center );
		Harness.Run( "wait 2", "tap 300 548" );
		Assert.True( quad.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) );
		Material material = Util.UIMaterial( true );
		Assert.Same( material, Util.BuildQuad( "own", material, "music_on.png", -30.0f, null, enums._ORIGIN.Center ).MaterialPtr );
	}

	// A right-anchored quad sits its x from the right edge; RecalculateBounds on a batch of two
	// quads, twice, gives each the bounds the rebuild gave and keeps four vertices a quad.
	[Fact]
	public void RightAnchorsKeepToTheScreenAndRecalculatedBoundsMatchTheRebuild()
	{
		Harness.Start( 120 );
		UIQuadObject right = Util.BuildQuad( "music_on.png", -30.0f, null, new Vector3( -100.0f, 1500.0f, 0.0f ), enums._ORIGIN.Center );
		right.Anchor = enums._ORIGIN.TopRight;
		UIQuadObject first = Util.BuildQuad( "sfx_on.png", -30.0f, null, new Vector3( 300.0f, 1500.0f, 0.0f ), enums._ORIGIN.Center );
		UIQuadObject second = Util.BuildQuad( "sfx_on.png", -30.0f, first.QuadBatch, new Vector3( 900.0f, 200.0f, 0.0f ), enums._ORIGIN.Center );
		Harness.Run( "wait 2", "tap 1436 548" );
		Assert.True( right.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) );
		Bounds bounds = first.m_RenderBounds, bounds2 = second.m_RenderBounds;
		first.QuadBatch.RecalculateBounds();
		first.QuadBatch.RecalculateBounds();
		Assert.Equal( bounds, first.m_RenderBounds );
		Assert.Equal( bounds2, second.m_RenderBounds );
		Assert.Equal( 8, ((System.Collections.IList)Harness.Own( first.QuadBatch, "m_Vertices" )).Count );
	}

	// A batch given another object destroys that one, and its mesh, with it; a mesh collider
	// asked for after a box collider is set up on the batch's mesh.
	[Fact]
	public void ABatchDestroysItsObjectAndMeshAndTakesAMeshColliderAfterABoxOne()
	{
		Harness.Start( 5 );
		fenrolio.CQuadBatch batch = fenrolio.UIQuadBatcher.Instance.Add( "colliders", Util.UIMaterial( true ) );
		Mesh mesh = batch.ObjectPtr.GetComponent<MeshFilter>().sharedMesh;
		batch.AddBoxCollider();
		batch.AddMeshCollider();
		Assert.Same( mesh, batch.ObjectPtr.GetComponent<MeshCollider>().sharedMesh );
		GameObject other = new GameObject( "other" );
		batch.ObjectPtr = other;
		fenrolio.UIQuadBatcher.Instance.Destroy( batch );
		Assert.True( other == null );
		Assert.True( mesh == null );
	}
}
