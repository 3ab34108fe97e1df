/*
 * Loads the atlas descriptions listed in the inspector from Resources, turns each into sheets and
 * images, and keeps a flat list of every image filename for access by index. LoadSheetData clears
 * earlier results, calls Load for each entry and writes the sheet and image totals back onto that
 * entry. Load parses the XML, creates a sheet with its own material for each sheet node, and
 * rebuilds the filename list. Image searches the sheets in load order. The static Instance is set
 * whenever loading runs.
 */
namespace fenrolio
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Collections.Generic;
	using UnityEngine;

  public class CAtlasManager : MonoBehaviour
  {
		/// <summary>
		/// Counts filled by one Load call; the caller resets them before each entry.
		/// </summary>
		public class AtlasLoadData
		{
			public bool m_Error;
			public int m_SheetCount;
			public int m_ImageCount;
		}
		
		private class DocumentData
		{
		  public XmlDocument    	m_pDocument;
		  public XmlNode 					m_pRoot;
		}

	  /// <summary>
	  /// Built in sheet order, then image order, across all loaded sheets; callers index into it by
	  /// position.
	  /// </summary>
	  private List<string> 					m_Filenames;
    private List<DocumentData> 		m_Documents   		= new List<DocumentData>();
	  private List<Atlas_Sheet>    	m_pSheet    			= new List<Atlas_Sheet>();
	  
	  [System.Serializable]
	  public class AtlasData
	  {
		  public TextAsset				m_AtlasData			= new TextAsset();
  		public string						m_BaseFolder		= "";
  		public int							m_TotalSheets;
  		public int							m_TotalImages;
    }
    public List<AtlasData>	m_AtlasData	= new List<AtlasData>();
	  public bool						  m_UpdateOnValidate;

	  static public CAtlasManager Instance = null;

    #region properties
	  public bool UpdateOnValidate {
		  get { return m_UpdateOnValidate; }
 		  set { m_UpdateOnValidate = value; }
  	}

	  public List<string> Filenames {
		  get { return m_Filenames; }
	  }
    #endregion

	  void Start ()
	  {
      LoadSheetData();
	  }

	  void OnValidate()
	  {
		  // Reloading here first drops the sheets and documents already loaded, so repeated reloads
		  // add no duplicates.
		  if( UpdateOnValidate )
  			LoadSheetData();
	  }
	
	  void GetFilenames()
	  {
		  // Rebuilt from scratch after every Load, so it covers all sheets loaded so far.
		  if( m_Filenames == null )
  			m_Filenames = new List<string>();

		  m_Filenames.Clear();
		  foreach(Atlas_Sheet sheet in m_pSheet)
		  {
        for(int i=0;i<sheet.Images.Count;i++)
          m_Filenames.Add(sheet.Images[i].Filename);
      }
	  }

	  void LoadSheetData()
	  {
		  Instance 					= this;
		  m_pSheet.Clear();
		  m_Documents.Clear();
		  AtlasLoadData pLoadData = new AtlasLoadData();
		  pLoadData.m_Error 			= false;
		  pLoadData.m_ImageCount 		= 0;
		  pLoadData.m_SheetCount 		= 0;
		
		  foreach(AtlasData data in m_AtlasData)
		  {
			  if( data != null )
			  {
          // Totals are reset for each entry, so each entry records only its own counts.
          pLoadData.m_Error  = false;
          pLoadData.m_ImageCount = 0;
          pLoadData.m_SheetCount = 0;
				  if(data.m_AtlasData !=  null)
				  {
					  // The asset's name is passed rather than a path, so the Resources path is
					  // the base folder plus that name.
					  Load(data.m_AtlasData.name,data.m_BaseFolder,true,ref pLoadData);
					  data.m_TotalSheets = pLoadData.m_SheetCount;
					  data.m_TotalImages = pLoadData.m_ImageCount;
  				}
	  		}
		  }
	  }
	
	  public void Load(string filename,string _basefolder,bool _loadtextures,ref AtlasLoadData _data)
	  {
  		// Now load the TextAsset.
		  TextAsset textAsset 	= (TextAsset)Resources.Load(_basefolder+filename,typeof(TextAsset));
		  if( textAsset==null )
		  {
  			Debug.Log("Missing Resource Text File for Atlas Manager: " + filename);
	  		return ;
		  }
		  MemoryStream pStream = new MemoryStream(textAsset.bytes); 
		  XmlTextReader pTextReader = new XmlTextReader(pStream);
		  // With no resolver, the reader does not fetch external resources such as DTDs.
		  pTextReader.XmlResolver = null;
		
  		DocumentData pDocData 	= new DocumentData();
  		pDocData.m_pDocument		= new XmlDocument();
  		pDocData.m_pDocument.Load(pTextReader);
  		// Each parsed document is kept until the next LoadSheetData clears the list.
  		m_Documents.Add(pDocData);
		  pDocData.m_pRoot			= pDocData.m_pDocument.SelectSingleNode("Settings");

  		if( pDocData.m_pRoot != null )
  		{
	  		// Only the first child of the Settings root is read; its Count attribute gives how
	  		// many sheet nodes to read, by position, and must not exceed its child count.
	  		XmlNode pNode = pDocData.m_pRoot.ChildNodes[0];
  			if( pNode != null )
  			{
  				int iCount=int.Parse(pNode.Attributes["Count"].InnerText);
  				_data.m_SheetCount = iCount;
          for(int i=0;i<iCount;i++)
  				{
  					Atlas_Sheet sheet 		= new Atlas_Sheet();
						// Each sheet gets its own material named by its 1-based position, such as
						// Sheet_1 and Sheet_2; the numbering starts again for each atlas file.
						sheet.MaterialPtr			= new Material(Shader.Find("Custom/UIShader"));
						sheet.MaterialPtr.name = "Sheet_" + (i+1);

    				sheet.LoadImages(pNode.ChildNodes[i],_basefolder,_loadtextures);
	  				m_pSheet.Add(sheet);
		  			_data.m_ImageCount += sheet.ImageCount;
			  	}
			  }
  		}

		  GetFilenames();
	  }  

	  public void ForceSheetLoad(int _id)
	  {
		  // The id is a position in the sheet list, which spans all loaded atlas files in load
		  // order.
		  m_pSheet[_id].LoadTextureSheet();
	  }

	  /// <summary>
	  /// Returns the first match across the sheets in load order, or null; by default names must
	  /// match in full, ignoring case.
	  /// </summary>
	  public Atlas_Image Image(string filename,bool _ignorelengthcheck = false)
	  {
  		Atlas_Image image = null;

		  foreach(Atlas_Sheet sheet in m_pSheet)
		  {
  			image = sheet.FindViaName(filename,_ignorelengthcheck);
	  		if( image!= null )
		  		return image;
		  }
		  return null;
	  }
  }
}
