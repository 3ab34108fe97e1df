/*
 * Keeps a list of named bitmap fonts and builds each one from its XML asset on Start, or on
 * inspector validation when the flag is set. Other code looks fonts up by a partial,
 * case-insensitive name through the static Instance, which both entry points set before loading.
 */
using UnityEngine;
using System.Collections.Generic;

public class CFontManager : MonoBehaviour {

	public bool m_UpdateOnValidate;

	[System.Serializable]
	public class CFontData
	{
		CLargeBitmapFont m_Font;
		public string m_Name 							= "";
		public TextAsset m_FontXmlFile 		= new TextAsset();
    	public string m_BaseFolder				= "";

		public CLargeBitmapFont Font { get { return m_Font; } set { m_Font=value; } }
	}

	public List<CFontData> m_Fonts = new List<CFontData>();
	static public CFontManager Instance = null;

	public bool UpdateOnValidate {
		get {
			return m_UpdateOnValidate;
		} set {
			m_UpdateOnValidate = value;
		}
	}
	
	void LoadFontData()
	{
		foreach(CFontData data in m_Fonts)
		{
			if( data!=null )
			{
				// Fonts that are already built are kept, so a repeated validation only builds
				// entries whose font is still null; the XML path is the base folder plus the
				// asset's name.
				if( data.Font==null )
				{
					data.Font = new CLargeBitmapFont();
					data.Font.InitialiseFromXml(data.m_BaseFolder + data.m_FontXmlFile.name);
				}
			}
		}

        //NOTE: Hack! there is a issue with drawing floats, they look blurry while those that are Ints look sharp.
        // Padding the font fixes this.
        CLargeBitmapFont pFont = Instance.Find("72TartineBlack");

        pFont.PadLetters(5, 5, 5, 5);
    }
	
	void OnValidate()
	{
		Instance = this;
		if( m_UpdateOnValidate )
		  LoadFontData();
	}
	
	// Use this for initialization
	void Start () {
		Instance = this;
		LoadFontData();
	}
	
	public CLargeBitmapFont Find(string _name)
	{
		foreach(CFontData data in m_Fonts)
		{
			// Returns the first entry whose name contains the search text, so a short search
			// string can match an earlier, longer name.
			if( data.m_Name.IndexOf(_name, System.StringComparison.OrdinalIgnoreCase) != -1 )
				return data.Font;
		}
		return null;
	}

	void Destroy()
	{
		foreach(CFontData data in m_Fonts)
		{
			data.Font.Destroy();
			data.Font = null;
		}
		m_Fonts.Clear();
	}
}
