using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Starts the game as the start does, in a data folder of its own, and keeps the lines it logs.
/// </summary>
public static class Harness
{
	public static List<string> Lines = new List<string>();
	public static string DataPath;
	static TcpListener s_Internet;
	static readonly byte[] s_Png = Convert.FromBase64String( "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAADklEQVR4nGP4DwYMEAoAU7oL9ZisIGcAAAAASUVORK5CYII=" );

	/// <summary>
	/// The internet is a proxy on 127.0.0.1 answering any GET with 200 and a PNG (as .ci/proxy.py):
	/// the network check, the Parse server and the ad server are reached. Offline, a port where
	/// nothing listens. No outside address is called.
	/// </summary>
	public static void Online( bool _online )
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
		System.Net.Http.HttpClient.DefaultProxy = new WebProxy( "http://127.0.0.1:" + (_online ? ((IPEndPoint)s_Internet.LocalEndpoint).Port : 9) );
	}

	class Capture : StringWriter
	{
		public override void WriteLine( string value )
		{
			lock(Lines) Lines.Add( value );
		}
	}

	public static void Start( int frames = 300, string dataPath = null, bool online = false )
	{
		Online( online );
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
		// Online, the store comes down while the title shows, as on a device, so that its reload (which
		// marks the packs in error for a frame) is done before the map opens a new player's first level.
		if(online)
		{
			Run( "wait 1" );
			for(DateTime end = DateTime.Now.AddSeconds( 4 ); DateTime.Now < end && !StoreAnswered(); ) Thread.Sleep( 2 );
			frames--;
		}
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

	/// <summary>Runs frames until the answers from other threads are in, for 4 s at most.</summary>
	public static void WaitUntil( Func<bool> _done )
	{
		for(DateTime end = DateTime.Now.AddSeconds( 4 ); DateTime.Now < end && !_done(); Thread.Sleep( 2 )) Run( "wait 2" );
		Xunit.Assert.True( _done() );
	}

	// The store's answer is saved, or dropped when it comes before CParse.Update sets the store's path.
	static bool StoreAnswered()
	{
		lock(Lines) return Lines.Contains( "CParse:SaveLocalStoreData:" ) || Lines.Exists( l => l != null && l.EndsWith( "Finished Saving LocalStore Data Out" ) );
	}

	/// <summary>A private field of the game's object, by name.</summary>
	public static object Own( object _of, string _field )
	{
		return _of.GetType().GetField( _field, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( _of );
	}

	/// <summary>The quit, with a pop-up shown, frees its large panel's batch.</summary>
	public static void QuitFreesPanel( object _popup )
	{
		fenrolio.CQuadBatch panel = (fenrolio.CQuadBatch)Own( _popup, "m_Panel" );
		Engine.Quit();
		Xunit.Assert.DoesNotContain( panel, fenrolio.UIQuadBatcher.Instance.Batches );
	}

	public static bool Logged( string text )
	{
		lock(Lines) return Lines.Exists( l => l != null && l.Contains( text ) );
	}
}
