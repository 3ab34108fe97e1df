/*
 * Static helpers for a Unity UI layer drawn as quads. Most methods create or refresh UIQuadObject
 * instances from atlas images or plain textures, setting UVs, size, name, origin and offset, and
 * may register them with a CQuadBatch taken from UIQuadBatcher, keyed by texture or file name.
 * Other helpers parse comma-separated numbers into vectors and rects, make null-tolerant lifecycle
 * calls on CBaseClass, convert screen positions to a centred design space and shuffle lists. Log
 * tags messages with the caller's name and holds them in m_UnintialisedLogs until
 * Logging.m_pInstance exists, then flushes them in order.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using fenrolio;


public class Util {
/// <summary>
/// Static buffer shared by every Log call: it holds messages written before Logging.m_pInstance
/// exists and is emptied on the first Log call after it does.
/// </summary>
public static List<string> m_UnintialisedLogs = new List<string>();

/// <summary>
/// Empties and renames the given mesh, then puts a new GameObject named meshname + "_GameObject"
/// into the caller's variable, with a MeshFilter holding that mesh and a MeshRenderer.
/// </summary>
public static void AddMeshSettings( ref GameObject obj, ref Mesh mesh, string meshname )
{
	mesh.Clear();
	mesh.name = meshname;

	obj = new GameObject(meshname + "_GameObject");
		MeshFilter filter = obj.AddComponent<MeshFilter>();
		filter.mesh = mesh;
		
	MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
}
/// <summary>
/// Folds each character into _hash by multiplying by 33 (shift left 5 plus itself) and XORing the
/// char code. Starting from 0, "A" gives 65, and "AB" gives 65*33=2145 XOR 66 = 2083. The caller's
/// starting value is kept, so several strings can be chained into one hash; overflow wraps in an
/// unchecked context.
/// </summary>
public static void Hash( string _text, ref long _hash )
{
	for(int i=0;i<_text.Length;i++)
		_hash = ((_hash << 5) + _hash) ^ _text[i];
}
	
/// <summary>
/// Splits on commas and parses the first two parts with float.Parse in the current culture, so
/// "1.5,2" gives (1.5, 2). Extra parts are ignored; fewer parts throw IndexOutOfRangeException, and
/// text that is not a number throws FormatException.
/// </summary>
public static Vector2 Parse2(string text)
{
	string[] splitstring = text.Split(new char[] { ',' });
	return new Vector2(float.Parse(splitstring[0]), float.Parse(splitstring[1]));
}
/// <summary>
/// Same as Parse2 with three parts: "1,2,3" gives (1, 2, 3).
/// </summary>
public static Vector3 Parse3(string text)
{
	string[] splitstring = text.Split(new char[] { ',' });
	return new Vector3(float.Parse(splitstring[0]), float.Parse(splitstring[1]), float.Parse(splitstring[2]));
}
/// <summary>
/// Same as Parse2 with four parts, in x, y, z, w order.
/// </summary>
public static Vector4 Parse4(string text)
{
	string[] splitstring = text.Split(new char[] { ',' });
	return new Vector4(float.Parse(splitstring[0]), float.Parse(splitstring[1]), float.Parse(splitstring[2]), float.Parse(splitstring[3]));
}
/// <summary>
/// The four parts are x, y, width and height in that order, so "10,20,100,50" is a 100x50 rect at
/// (10, 20).
/// </summary>
public static Rect ParseRect(string text)
{
	string[] splitstring = text.Split(new char[] { ',' });
	return new Rect(float.Parse(splitstring[0]), float.Parse(splitstring[1]), float.Parse(splitstring[2]), float.Parse(splitstring[3]));
}

/// <summary>
/// Half the screen size in pixels; at 1920x1080 this is (960, 540).
/// </summary>
public static UnityEngine.Vector2 ScreenCenter() { return new UnityEngine.Vector2( Screen.width/2.0f, Screen.height/2.0f );}

public static UIQuadObject BuildQuad(string _name, Material _material, Atlas_Image _image, float _zoverride, enums._ORIGIN _origin)
{
	// The quad is drawn from the image's atlas sheet texture and takes the image's UV rect and
	// trimmed size.
	UIQuadObject quad = UIQuadManager.Instance.Add( _material, _image.Sheet.TexturePtr, _zoverride );
	quad.AllowScreenPositionCalculation = true;
	quad.SetUV( _image.UV.xMin, _image.UV.yMin, _image.UV.xMax, _image.UV.yMax );
	quad.Size = _image.TrimSize;
	quad.Name = _name;
	quad.Origin = _origin;
	quad.Offset = Vector3.zero;
	// An image stored rotated 90 degrees in the atlas has width and height swapped, so a TrimSize
	// of (40, 100) gives a Size of (100, 40), and RotationOffset turns it back upright.
	if(_image.Rotated == 90)
	{
		quad.Size = new Vector2( _image.TrimSize.y, _image.TrimSize.x );
		quad.OriginalSize = quad.Size;
		quad.RotationOffset = 90.0f;
	}

	return quad;
}
public static UIQuadObject BuildQuad(string _name, Material _material, string _imagename, float _zoverride, enums._ORIGIN _origin)
{
	// Looks the image up by name; when it is not found the method returns null and creates no
	// quad.
	Atlas_Image _image = fenrolio.CAtlasManager.Instance.Image(_imagename, false );
	if(_image != null)
	{
		UIQuadObject quad = UIQuadManager.Instance.Add( _material, _image.Sheet.TexturePtr, _zoverride );
		quad.AllowScreenPositionCalculation = true;
		quad.SetUV( _image.UV.xMin, _image.UV.yMin, _image.UV.xMax, _image.UV.yMax );
		quad.Size = _image.TrimSize;
		quad.OriginalSize = quad.Size;
		quad.Name = _name;
		quad.Origin = _origin;
		quad.Offset = Vector3.zero;
		
		if(_image.Rotated == 90)
		{
			quad.Size = new Vector2( _image.TrimSize.y, _image.TrimSize.x );
			quad.OriginalSize = quad.Size;
			quad.RotationOffset = 90.0f;
			// DirtyRotation marks the changed rotation offset to be applied.
			quad.DirtyRotation = true;
		}
		
		return quad;
	}
	
	return null;
}

/// <summary>
/// Same as the previous overload, but also adds the quad to _batch when one is given.
/// </summary>
public static UIQuadObject BuildQuad(string _name, Material _material, string _imagename, float _zoverride, CQuadBatch _batch, enums._ORIGIN _origin)
{
	Atlas_Image _image = fenrolio.CAtlasManager.Instance.Image(_imagename, false );
	if(_image != null)
	{
		UIQuadObject quad = UIQuadManager.Instance.Add( _material, _image.Sheet.TexturePtr, _zoverride );
		quad.AllowScreenPositionCalculation = true;
		quad.SetUV( _image.UV.xMin, _image.UV.yMin, _image.UV.xMax, _image.UV.yMax );
		quad.Size = _image.TrimSize;
		quad.OriginalSize = quad.Size;
		quad.Name = _name;
		quad.Origin = _origin;
		quad.Offset = Vector3.zero;
		
		if(_image.Rotated == 90)
		{
			quad.Size = new Vector2( _image.TrimSize.y, _image.TrimSize.x );
			quad.OriginalSize = quad.Size;
			quad.RotationOffset = 90.0f;
			quad.DirtyRotation = true;
		}
		
		if(_batch != null)
			_batch.Add( quad );
		
		return quad;
	}
	
	return null;
}


/// <summary>
/// A whole texture is used, so the UVs span 0..1 and the size is the texture's pixel size, e.g.
/// 256x128 gives Size (256, 128).
/// </summary>
public static UIQuadObject BuildQuad(string _name, Material _material, Texture2D _texture, float _zoverride, enums._ORIGIN _origin)
{
	UIQuadObject quad = UIQuadManager.Instance.Add(_material, _texture, _zoverride);
	quad.AllowScreenPositionCalculation = true;
	quad.SetUV( 0, 0, 1, 1 );
	quad.Name = _name;
	quad.Origin = _origin;
	quad.Offset = Vector3.zero;
	quad.Size = new Vector2( (float)_texture.width, (float)_texture.height );
	quad.OriginalSize = quad.Size;
	return quad;
}
/// <summary>
/// Same as the previous overload, but also adds the quad to _batch when one is given.
/// </summary>
public static UIQuadObject BuildQuad(string _name, Material _material, Texture2D _texture, float _zoverride, CQuadBatch _batch, enums._ORIGIN _origin)
{
	UIQuadObject quad = UIQuadManager.Instance.Add(_material, _texture, _zoverride);
	quad.AllowScreenPositionCalculation = true;
	quad.SetUV( 0, 0, 1, 1 );
	quad.Name = _name;
	quad.Origin = _origin;
	quad.Offset = Vector3.zero;
	quad.Size = new Vector2( (float)_texture.width, (float)_texture.height );
	quad.OriginalSize = quad.Size;
	
	if(_batch != null)
		_batch.Add( quad );
	
	return quad;
}

/// <summary>
/// Uses the image's own sheet material and its file name as the quad name, then adds the quad to
/// the batch UIQuadBatcher returns for that file name and material. The position is set after
/// batching. A null image gives null.
/// </summary>
public static UIQuadObject BuildQuad(Atlas_Image _image, float _zoverride, Vector3 _position, enums._ORIGIN _origin)
{
	if(_image != null)
	{
		UIQuadObject quad = UIQuadManager.Instance.Add( _image.Sheet.MaterialPtr, _image.Sheet.TexturePtr, _zoverride );
		quad.AllowScreenPositionCalculation = true;
		quad.SetUV( _image.UV.xMin, _image.UV.yMin, _image.UV.xMax, _image.UV.yMax );
		quad.Size = _image.TrimSize;
		quad.OriginalSize = quad.Size;
		quad.Name = _image.Filename;
		quad.Origin = _origin;
		quad.Offset = Vector3.zero;
		
		if(_image.Rotated == 90)
		{
			quad.Size = new Vector2( _image.TrimSize.y, _image.TrimSize.x );
			quad.OriginalSize = quad.Size;
			quad.RotationOffset = 90.0f;
			quad.DirtyRotation = true;
		}
		
		UIQuadBatcher.Instance.Add( _image.Filename, _image.Sheet.MaterialPtr ).Add( quad );
		quad.Position = _position;
		
		return quad;
	}
	
	return null;
}

/// <summary>
/// Takes the batch for the image's file name when none is passed, then builds through the
/// name-based overload, which looks the same image up again by file name; Origin is set once more
/// after that call.
/// </summary>
public static UIQuadObject BuildQuad(Atlas_Image _texture, float _zoverride, CQuadBatch _batch, Vector3 _position, enums._ORIGIN _origin = enums._ORIGIN.Center)
{	
	if(_batch == null)
	{
		_batch = UIQuadBatcher.Instance.Add( _texture.Filename, _texture.Sheet.MaterialPtr );
	}
	UIQuadObject quad = BuildQuad( _texture.Filename, _texture.Sheet.MaterialPtr,_texture.Filename, _zoverride, _batch, _origin );
	quad.Offset = Vector3.zero;
	quad.Position = _position;
	quad.Origin = _origin;
	
	return quad;
}

/// <summary>
/// Looks the image up by name and uses its sheet material; with no batch passed, the batch for that
/// name and material is used.
/// </summary>
public static UIQuadObject BuildQuad(string _texture, float _zoverride, CQuadBatch _batch = null, Vector3 _position = default(Vector3), enums._ORIGIN _origin = enums._ORIGIN.Center)
{
	Atlas_Image _image = fenrolio.CAtlasManager.Instance.Image(_texture, false ); 
	
	if(_batch == null)
	{
		_batch = UIQuadBatcher.Instance.Add( _texture, _image.Sheet.MaterialPtr );
	}
	UIQuadObject quad = BuildQuad( _texture, _image.Sheet.MaterialPtr, _texture, _zoverride, _batch, _origin );
	quad.Offset = Vector3.zero;
	quad.Position = _position;
	quad.Origin = _origin;
	
	return quad;
}

/// <summary>
/// Makes a new material from the "Custom/UIShader" shader for this quad, batches it under the
/// texture's name, and returns the quad through _quad. The size is set to the texture's pixel size,
/// and the texture becomes the material's main texture last.
/// </summary>
public static void BuildUniqueQuad(ref UIQuadObject _quad, Texture2D _texture, float _zoverride, Vector3 _position = default(Vector3), enums._ORIGIN _origin = enums._ORIGIN.Center)
{
	Material material = new Material( Shader.Find("Custom/UIShader") );
	CQuadBatch batch = fenrolio.UIQuadBatcher.Instance.Add(_texture.name, material);
	_quad = BuildQuad(_texture.name, material, _texture, _zoverride, batch, _origin );
	_quad.Offset = Vector3.zero;
	_quad.Position = _position;
	_quad.Origin = _origin;
	_quad.SetSize( new Vector2(_texture.width, _texture.height) );
	material.mainTexture = _texture;
}

/// <summary>
/// Loads the material from a Resources path and returns the batch it used through _batch, so the
/// caller can add more quads to it.
/// </summary>
public static UIQuadObject BuildUniqueQuad(Texture2D _texture, string _materialreference, ref CQuadBatch _batch, float _zoverride, Vector3 _position, enums._ORIGIN _origin)
{
	Material material = Util.UniqueMaterial( _materialreference );
	_batch = fenrolio.UIQuadBatcher.Instance.Add(_texture.name, material);	
	UIQuadObject quad = BuildQuad(_texture.name, material, _texture, _zoverride, _batch, _origin );
	quad.Offset = Vector3.zero;
	quad.Position = _position;
	quad.Origin = _origin;
	
	return quad;
}

/// <summary>
/// Uses the material's main texture name as both batch key and quad name. The main texture must be
/// a Texture2D, or the cast throws InvalidCastException.
/// </summary>
public static UIQuadObject BuildUniqueQuad(Material _material, ref CQuadBatch _batch, float _zoverride, Vector3 _position = default(Vector3), enums._ORIGIN _origin = enums._ORIGIN.Center)
{
	_batch = fenrolio.UIQuadBatcher.Instance.Add(_material.mainTexture.name, _material);	
	UIQuadObject quad = BuildQuad(_material.mainTexture.name, _material, (Texture2D)_material.mainTexture, _zoverride, _batch, _origin );
	quad.Offset = Vector3.zero;
	quad.Position = _position;
	quad.Origin = _origin;
	
	return quad;
}

/// <summary>
/// Loads the material from a Resources path and builds a quad batched under the texture's name.
/// </summary>
public static UIQuadObject BuildUniqueQuad(Texture2D _texture, string _materialname, float _zoverride, Vector3 _position, enums._ORIGIN _origin)
{
	Material material = Util.UniqueMaterial(_materialname);
	CQuadBatch batch = fenrolio.UIQuadBatcher.Instance.Add(_texture.name, material);
	
	batch = fenrolio.UIQuadBatcher.Instance.Add(_texture.name, material);
	UIQuadObject quad = BuildQuad(_texture.name, material, _texture, _zoverride, batch, _origin );
	quad.Offset = Vector3.zero;
	quad.Position = _position;
	quad.Origin = _origin;	
	
	return quad;
}

/// <summary>
/// Reapplies an atlas image's UVs, size, name and rotation to a quad that already exists; the mesh
/// is not rebuilt here.
/// </summary>
public static void CheckQuadImage(ref UIQuadObject _quad, Atlas_Image _image)
{
	_quad.SetUV( _image.UV.xMin, _image.UV.yMin, _image.UV.xMax, _image.UV.yMax );
	_quad.Size = _image.TrimSize;
	_quad.OriginalSize = _quad.Size;
	_quad.Name = _image.Filename;
	if(_image.Rotated == 90)
	{
		_quad.Size = new Vector2( _image.TrimSize.y, _image.TrimSize.x );
		_quad.OriginalSize = _quad.Size;
		_quad.RotationOffset = 90.0f;
		_quad.DirtyRotation = true;
	}	
}

/// <summary>
/// True gives a new material from "Custom/UIShader" on every call; false gives the single material
/// held by Game.Instance.
/// </summary>
public static Material UIMaterial( bool _new )
{
	if(_new == true)
		return new Material(Shader.Find("Custom/UIShader") );
	
	return Game.Instance.UIMaterial;
}

/// <summary>
/// Resources.Load returns null when nothing is found at the path, and the cast keeps that null.
/// </summary>
public static Material UniqueMaterial( string _resource )
{
	return (Material)Resources.Load( _resource );
}

/// <summary>
/// Null input does nothing; otherwise the font is destroyed and the caller's variable is cleared.
/// </summary>
public static void Destroy( ref CLargeBitmapFont _object )
{
	if(_object == null)
	{
		_object = null;
		return;
	}
	
	_object.Destroy();	
	_object = null;
}

/// <summary>
/// Deletes the quad through UIQuadManager and clears the caller's variable; null input does
/// nothing.
/// </summary>
public static void Destroy( ref UIQuadObject _object )
{
	if(_object == null)
	{
		_object = null;
		return;
	}
	
	UIQuadManager.Instance.Delete( _object );
	_object = null;
}

/// <summary>
/// Deletes the quad through UIQuadManager; null input does nothing.
/// </summary>
public static void Destroy( UIQuadObject _object )
{
	if(_object == null)
	{
		_object = null;
		return;
	}
	
	UIQuadManager.Instance.Delete( _object );
	_object = null;
}

/// <summary>
/// Calls Initialise when the instance is not null and returns the same instance, so creating and
/// initialising can be done in one expression.
/// </summary>
public static CBaseClass InitialiseClass( CBaseClass _class )
{
	if(_class != null)
		_class.Initialise();
	
	return _class;
}

/// <summary>
/// Null-tolerant call to Update; FixedUpdateClass and DestroyClass below follow the same pattern.
/// </summary>
public static void UpdateClass( CBaseClass _class )
{
	if(_class != null)
		_class.Update();
}

public static void FixedUpdateClass( CBaseClass _class )
{
	if(_class != null)
		_class.FixedUpdate();
}

public static void DestroyClass( CBaseClass _class )
{
	if(_class != null)
	{
		_class.Destroy();
		_class = null;
	}
}

/// <summary>
/// Swaps the quad to another atlas image by name and rebuilds its mesh so the change shows; the
/// quad's name is kept. If the name is not found, the quad is left as it was.
/// </summary>
public static void UpdateQuadWithNewResource(ref UIQuadObject _quad, string _resource )
{
	Atlas_Image _image = fenrolio.CAtlasManager.Instance.Image(_resource, false );
	if(_image != null)
	{
		_quad.SetUV( _image.UV );
		_quad.Size = _image.TrimSize;
		_quad.OriginalSize = _quad.Size;
		if(_image.Rotated == 90)
		{
			_quad.Size = new Vector2( _image.TrimSize.y, _image.TrimSize.x );
			_quad.OriginalSize = _quad.Size;
			_quad.RotationOffset = 90.0f;
			_quad.DirtyRotation = true;
		}
		
		UIQuadManager.Instance.RebuildMesh( _quad );
	}
}
public static void UpdateQuadWithNewResource( UIQuadObject _quad, string _resource )
{
	Atlas_Image _image = fenrolio.CAtlasManager.Instance.Image(_resource, false );
	if(_image != null)
	{
	    _quad.SetUV( _image.UV );
	    _quad.Size = _image.TrimSize;
	    _quad.OriginalSize = _quad.Size;
        if (_image.Rotated == 90)
        {
            _quad.Size = new Vector2(_image.TrimSize.y, _image.TrimSize.x);
            _quad.OriginalSize = _quad.Size;
            _quad.RotationOffset = 90.0f;
            _quad.DirtyRotation = true;
        }
		
		UIQuadManager.Instance.RebuildMesh( _quad );	
	}
}

/// <summary>
/// The key count is read once, then key 0 is removed that many times, which leaves the curve with
/// no keys.
/// </summary>
public static void ClearAnimationTable( ref AnimationCurve _curve )
{
	int length = _curve.keys.Length;
	for(int i=0;i<length;i++)
	{
		_curve.RemoveKey(0);
	}	
}

// NOTE: _object is the object that called this function
public static void Log( object _object, string _text )
{
	// When this flag is set, nothing is logged anywhere.
	if(!Game.Instance.m_DisableLoggingApartFromEditor)
	{
		string _message = string.Empty;
		
		System.Diagnostics.StackTrace diagnosticTrace = new System.Diagnostics.StackTrace();
		// Frame 0 is Log itself, so frame 1 is the method that called Log.
		string functionName = diagnosticTrace.GetFrame(1).GetMethod().Name;
		
		if(_object != null)
		{
			_message = _object.GetType().Name + ":" + functionName + ":" + _text;
		}
		else
		{
			_message = "NULL :" + functionName + ":" + _text;
		}
		Debug.Log( _message );
		
		// Buffered messages go out first, with a prefix, so the logger receives them in the order
		// they were written.
		if(Logging.m_pInstance != null)
		{
			if(m_UnintialisedLogs.Count > 0)
			{
				for(int i=0;i<m_UnintialisedLogs.Count;i++)
				{
					Logging.m_pInstance.Message( "UNINITIALISED LOGS: " + m_UnintialisedLogs[i] );
				}
				m_UnintialisedLogs.Clear();
			}
			
			Logging.m_pInstance.Message( _message );
		}
		else
		{
			m_UnintialisedLogs.Add( _message );
		}
		
		diagnosticTrace = null;
	}
}

/// <summary>
/// Moves a top-left, y-down screen point to a centred, y-up design space. With a 1024x768 design,
/// (0, 0) becomes (-512, 384) and (512, 384) becomes (0, 0). The z value of _out is not changed.
/// </summary>
public static void ConvertPosition( Vector3 _in, ref Vector3 _out )
{	
	_out.x = (_in.x - (Game.Instance.m_fDesignedWidth/2.0f));
	_out.y = (Game.Instance.m_fDesignedHeight/2.0f) - _in.y;
}

public static bool AllowedTouchCheck()
{
	// The checks run left to right and stop at the first false one, so Touch is read only when
	// CGame_Controller.Instance exists.
	if(Game.Instance != null && CGame_Controller.Instance != null && CGame_Controller.Instance.Touch != null && Game.Instance.FoundScreenSize == true)
		return true;
	
	return false;	
}

public static bool CheckPrevClickState(ref UIQuadObject _quad, CGame_Controller._STATE _state )
{			
	// True only when a touch exists, its previous state equals _state, and the converted touch
	// position falls inside the quad.
	if(	CGame_Controller.Instance.Touch != null && 
		CGame_Controller.Instance.Touch.m_PrevState == _state && 
		_quad.IsClickWithinArea( CGame_Controller.Instance.ConvertedPos ) == true )
	{
		return true;
	}

	return false;
}

/// <summary>
/// Shuffles in place and returns the same list. Lists with fewer than two items come back
/// unchanged.
/// </summary>
public static List<T> ShuffleList<T>( List<T> _list, int _amount )
{
	if(_list.Count < 2)
		return _list;
	
	int first = 0;
	int second = 0;
	T temp = _list[0];
	
	do
	{
		first = UnityEngine.Random.Range(0, _list.Count);
		second = UnityEngine.Random.Range(0, _list.Count);
		
		// Only swaps of two different indices count toward _amount, so exactly _amount real swaps
		// are made. Because the loop is do-while, at least one swap is made even when _amount is
		// zero or less.
		if(first != second)
		{
			temp = _list[first];
			_list[first] = _list[second];
			_list[second] = temp;
			--_amount;
		}
	}while(_amount > 0);
	
	return _list;
}

public static void RemoveUnusedAssets()
{
	// Starts Unity's unloading of assets that nothing references; the returned operation is not
	// awaited, so unloading may finish after this returns.
	UnityEngine.Resources.UnloadUnusedAssets();
}
}
