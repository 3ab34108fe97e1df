using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Starts the game as the start does, in a data folder of its own, and keeps the lines it logs.
/// </summary>
public static class Harness
{
	public static List<string> Lines = new List<string>();
	public static string DataPath;

	// Offline by default: the network check goes to a port on this machine where nothing listens.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Offline()
	{
		System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy( "http://127.0.0.1:9" );
	}

	class Capture : StringWriter
	{
		public override void WriteLine( string value )
		{
			lock(Lines) Lines.Add( value );
		}
	}

	public static void Start( int frames = 300, string dataPath = null )
	{
		DataPath = dataPath ?? NewDevice();
		Lines.Clear();
		Console.SetOut( new Capture() );
		// The SDKs' static events and ids outlive a scene, as they would a Unity scene: drop an
		// earlier scene's handlers.
		foreach(FieldInfo f in typeof( Unibiller ).GetFields( BindingFlags.Static | BindingFlags.NonPublic ))
			if(typeof( Delegate ).IsAssignableFrom( f.FieldType )) f.SetValue( null, null );
		foreach(FieldInfo f in typeof( MoPubManager ).GetFields())
			f.SetValue( null, null );
		ELANManager.currentNotificationIDs.Clear();
		Engine.Reset();
		Engine.Configure( 1536, 2048, DataPath );
		Parse.ParseClient.Reset();
		FB.Reset();
		Scene.Build();
		Run( "wait " + frames );
	}

	/// <summary>
	/// A new data folder; with silver packs, its user.xml holds them, so the map opens without the
	/// tutorial.
	/// </summary>
	public static string NewDevice( string silver = null )
	{
		string dir = Path.Combine( Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString( "N" ) );
		Directory.CreateDirectory( dir );
		if(silver != null)
			File.WriteAllText( Path.Combine( dir, "user.xml" ), "<user><silverPacks silverPacks=\"[" + silver + "]\" /></user>" );
		return dir;
	}

	/// <summary>Runs typed commands, one a line, as the start reads them.</summary>
	public static void Run( params string[] commands )
	{
		foreach(string c in commands)
			Engine.Execute( c );
	}

	public static bool Logged( string text )
	{
		lock(Lines) return Lines.Exists( l => l != null && l.Contains( text ) );
	}
}
