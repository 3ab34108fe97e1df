/*
 * Describes one image packed in an atlas sheet: its sizes, trim, rotation, position and texture
 * coordinates, all read from an XML node's attributes, plus a hash of its filename that the sheet
 * uses for lookup by hash.
 */
namespace fenrolio
{
	using System;
	using System.Xml;
	using UnityEngine;

	[System.Serializable]
  public class Atlas_Image
  {
	  long		m_HashCode;
	  int			m_iRotated;

	  [HideInInspector]
	  Atlas_Sheet		m_pContactSheet;
	  public Vector2 m_vSize						= new Vector2(0,0);
	  public Vector2 m_vTrimSize 				= new Vector2(0,0);
	  public Vector4 m_vTrimPosition		= new Vector4(0,0,0,0);
    private Vector2 m_vPosition				= new Vector2(0,0);
	  public Rect		 m_vUV						= new Rect(0,0,0,0);
	  string m_cFilename						= "";

	  public long HashCode { get { return m_HashCode;	}	set	{	m_HashCode = value;	} }
  	public string Filename { get { return m_cFilename; }	set { m_cFilename = value; } }
	  public Vector2 Size    { get { return m_vSize;     }	set	{	m_vSize = value;	} }
  	public Vector2 TrimSize	{	get { return m_vTrimSize;	}	set	{	m_vTrimSize = value;	} }
	  public Vector4 TrimPosition	{	get { return m_vTrimPosition;	}	set	{	m_vTrimPosition = value;	} }
  	public int Rotated			{	get { return m_iRotated;	}	set	{	m_iRotated = value;	} }
	  public Vector2 Position { get { return m_vPosition;	} set	{	m_vPosition = value; }	}
	  public Rect UV			    { get { return m_vUV;				}	set	{	m_vUV = value;			 }	}
	  public Atlas_Sheet Sheet { get { return m_pContactSheet; } set { m_pContactSheet = value; }	}
	
	  public void Load(XmlNode _node)
	  {
	  	Filename 	= Filename.TrimStart('/');
		  // Each listed attribute must be present; for a missing one the attribute indexer returns
		  // null and reading InnerText throws.
		  Filename  = _node.Attributes["Filename"].InnerText;
      Size			=       Util.Parse2(_node.Attributes["Size"].InnerText);
		  TrimSize	=       Util.Parse2(_node.Attributes["TrimSize"].InnerText);
  		TrimPosition=		    Util.Parse4(_node.Attributes["TrimPos"].InnerText);
	  	Rotated 	= int.Parse(_node.Attributes["Rotated"].InnerText);
		  Position 	=       Util.Parse2(_node.Attributes["Position"].InnerText);

		  // We want to convert the coords to unity coord systems.
      Vector4 uv=Util.Parse4(_node.Attributes["UV"].InnerText);
		  float height  =  uv.w - uv.y;
		  // The source V axis is flipped for Unity; for example, uv (0.1, 0.2, 0.3, 0.5) gives
		  // height 0.3 and a Rect at x 0.1, y 0.5, width 0.2, height 0.3.
		  UV                = new Rect(uv.x,1.0f-uv.y-height,(uv.z - uv.x),(uv.w - uv.y));
		
		  // Leading slashes are removed before hashing, so names with and without them hash the
		  // same.
		  Filename  = Filename.TrimStart('/');
		  Util.Hash(Filename,ref m_HashCode);
	  }
  }
}
