/*
 * Holds one atlas texture sheet and the images cut from it. LoadImages reads the sheet's filename
 * and size from an XML node, can load its texture from Resources into the sheet's material, and
 * builds one image per child node, linking each back to the sheet. Images can then be found by
 * filename hash or by name.
 */
namespace fenrolio
{
	using System;
	using System.Xml;
	using System.Collections.Generic;
	using UnityEngine;

	public class Atlas_Sheet
	{
	  Material			    m_Material;
	  Texture2D 		    m_pTexture;
	  bool				      m_SheetLoaded     = false;
	  string				    m_cBaseFolder     = "";
    string            	m_cFilename   		= "";
  	Vector2           	m_vSize       		= new Vector2(0,0);
    List<Atlas_Image>   m_pImages     		= new List<Atlas_Image>();
	  float				      m_fPercentUsed     = 0.0f;

    // Properties
	  public Material MaterialPtr {
		  get { return m_Material; }
		  set { m_Material = value; }
  	}
	  public Texture2D TexturePtr {
		  get { return m_pTexture; }
  	}
	  public bool SheetLoaded {
		  get { return m_SheetLoaded; }
		  set { m_SheetLoaded = value; }
  	}
  	public int ImageCount { 	get {	return m_pImages.Count;	}	}
	  public float PercentUsed {
  		get { return m_fPercentUsed; }
		  set { m_fPercentUsed = value; }
  	}
    public string BaseFolder { get {	return m_cBaseFolder;	} set { m_cBaseFolder = value; } }
    public string Filename   { get {	return m_cFilename;   }	set	{	m_cFilename = value;  } }
    public Vector2 Size      { get {	return m_vSize;       }	set	{	m_vSize = value;      } }
    public List<Atlas_Image> Images { get { return m_pImages; } }
    
	  public void LoadTextureSheet()
    {  
		  //  'Remove in the extension.
		  Filename	= Filename.Replace(".png",string.Empty);
		  // Resources.Load takes a path without an extension, so the path is the base folder plus
		  // the bare name.
		  string tempString = m_cBaseFolder + Filename;

		  m_pTexture = Resources.Load(tempString) as Texture2D;
		
		  // The material is given the texture even when loading fails, in which case it gets null
		  // and SheetLoaded keeps its earlier value.
		  if( m_Material != null )
			  m_Material.SetTexture("_MainTex",m_pTexture);	
		  if( m_pTexture != null)
		  {
			  SheetLoaded = true;
		  }
		  else
		  {
			  Debug.Log("Sprite Sheet is null: " + tempString);
		  }
    }
	
    public void LoadImages(XmlNode _node,string _folderadditon,bool _loadtexture)
    {
		  m_cBaseFolder		  = _folderadditon;
		  // The texture is loaded only when the node names a file.
		  if( (_node.Attributes["Filename"] != null ) )
		  {
			  Filename		  = _node.Attributes["Filename"].InnerText;
        if (_loadtexture) {
          LoadTextureSheet();
        }
		  }
		  if( _node.Attributes["Size"] != null )
		  {     
			  Size			= Util.Parse2(_node.Attributes["Size"].InnerText);
		  }

		  if( Logging.m_pInstance != null )
    	Logging.m_pInstance.WriteLog("Load Image: " + m_cFilename,_node.InnerText);
    	
    	// Clearing first means a reload replaces the image list instead of adding to it; every
    	// child node is read as an image.
    	m_pImages.Clear();
        for(int i=0;i<_node.ChildNodes.Count;i++)
        {
      	  Atlas_Image image = new Atlas_Image();
        	image.Load(_node.ChildNodes[i]);
  	      image.Sheet=this;

          m_pImages.Add(image);
        }
    }
  
    /// <summary>
    /// Returns the first image with the given hash, or null.
    /// </summary>
    public Atlas_Image Find(long hash)
    {
		  foreach(Atlas_Image image in m_pImages)
		  {
  			if( image.HashCode == hash )
			  	return image;
      }
  		return null;
    }
  
    public Atlas_Image FindViaName(string filename, bool _ignorelengthcheck)
    {
		  foreach(Atlas_Image image in m_pImages)
		  {
  			// Matching is case-insensitive containment. With the length check it becomes a
  			// case-insensitive exact match; without it, the first name containing the text wins,
  			// so "btn" could match "btn_ok".
  			if( image.Filename.IndexOf(filename, StringComparison.OrdinalIgnoreCase) != -1 )
  			{
  				if( _ignorelengthcheck == false )
  				{
	  		  		if( image.Filename.Length == filename.Length )
			  			return image;
	  			}
  				else
	  				return image;
      }
    }
  		return null;
	}
  }
}
