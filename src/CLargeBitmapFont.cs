/*
 * Lays out a text string as textured quads cut from a bitmap font sheet, wrapping it into lines
 * and merging the quads into one batch for drawing. InitialiseFromXml, or Reference to an already
 * loaded font, fills the glyph table, material and texture. Text, SetPosition, SetScale,
 * SetDetails and ForceUpdate then call ProcessString. With m_Dirty set, ProcessString deletes the
 * old quads, splits the text into lines through CalculateLetterPositions, builds one quad per
 * drawable letter and rebuilds the batch; with it clear, it only moves the existing quads. Colour,
 * alpha, visibility and trimming all work on the quads kept in m_StringGraphics.
 */
#region "Using.."
using fenrolio;
using enums;
using System;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
#endregion

/// <summary>
/// Colour, Position, OffsetPosition, Scale, m_Scale, m_Colour, m_Angle, Dirty and m_Dirty are not
/// declared in this class and are used as inherited state.
/// </summary>
public class CLargeBitmapFont : Baseitem
{
	/// <summary>
	/// When this is null, ProcessString builds no letter quads.
	/// </summary>
	Texture2D m_FontTexture;

	/// <summary>
	/// Extra advance added to every letter and space, in unscaled units, later multiplied by scale
	/// and SizeScale.x.
	/// </summary>
	public float m_Padding;

	/// <summary>
	/// Set by a dirty ProcessString pass to the pixel width of the first line only.
	/// </summary>
	public float m_PixelStringWidth;

	/// <summary>
	/// Zero or less turns wrapping off; otherwise it is compared with both the scaled line width
	/// and the unscaled word width.
	/// </summary>
	public float m_MaxWordWrapWidth;

	/// <summary>
	/// Added to m_DefaultLetterHeight to give the vertical step between lines.
	/// </summary>
	public float m_HeightGap;

	/// <summary>
	/// Lines produced by CalculateLetterPositions, cleared and refilled on every dirty pass.
	/// </summary>
	List<CStringData> m_Strings = new List<CStringData>();

	/// <summary>
	/// When positive and the last line is wider, m_Scale is shrunk so that line fits; the new scale
	/// is kept for later layouts.
	/// </summary>
	public float m_ForceSingleLineWidth;

	/// <summary>
	/// Used as the z of every letter quad and passed to Util.BuildQuad.
	/// </summary>
	public float m_ZOverride;

	_Alignment m_Alignment;

	/// <summary>
	/// Created on the first ProcessString call and named after the text of that moment.
	/// </summary>
	public CQuadBatch m_Batch;

	Material m_Material;

	public CLargeBitmapFont() : base()
	{

	}

	#region Others
	public enum _Alignment
	{
		LEFT,
		CENTER,
		RIGHT
	}

	public class CharacterData
	{
		public string UsableCharacters
		{
			get { return m_UsableCharacters; }
			set { m_UsableCharacters = value; }
		}
		public int SheetWidth
		{
			get { return m_SheetWidth; }
			set { m_SheetWidth = value; }
		}
		public int SheetHeight
		{
			get { return m_SheetHeight; }
			set { m_SheetHeight = value; }
		}
		public int Amount
		{
			get { return m_Amount; }
			set { m_Amount = value; }
		}

		int m_SheetWidth;
		int m_SheetHeight;
		int m_Amount;
		string m_UsableCharacters = string.Empty;
	}

	/// <summary>
	/// Used both for glyph table entries (m_LetterData) and for placed letters that own a quad
	/// (m_StringGraphics).
	/// </summary>
	public class Letter
	{
		public int Code
		{
			get { return m_Code; }
			set { m_Code = value; }
		}
		public Vector2 Offset
		{
			get { return m_Offset; }
			set { m_Offset = value; }
		}
		public Vector2 Size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}
		public UIQuadObject Graphic
		{
			get { return m_Graphic; }
			set { m_Graphic = value; }
		}
		public float Scale
		{
			get { return m_Scale; }
			set { m_Scale = value; }
		}
		public Vector3[] SingleVerts
		{
			get { return m_SingleVerts; }
		}
		public Vector2[] SingleUVs
		{
			get { return m_SingleUVs; }
		}
		public Color[] VertColours
		{
			get { return m_VertColours; }
		}
		public int[] SingleTris
		{
			get { return m_SingleTris; }
		}

		public UIQuadObject m_Graphic;
		public float m_Top = 0f;
		public float m_Bottom = 0f;
		public float m_Left = 0f;
		public float m_Right = 0f;

		/// <summary>
		/// -1 marks an entry with no character code.
		/// </summary>
		public int m_Code = -1;
		public Vector2 m_Offset = new Vector2(0, 0);
		public Vector2 m_Size = new Vector2(0, 0);
		public float m_Scale = 1f;

		Vector3[] m_SingleVerts = new Vector3[4];
		Vector2[] m_SingleUVs = new Vector2[4];
		Color[] m_VertColours = new Color[4];
		int[] m_SingleTris = new int[6];
		public float Top
		{
			get { return m_Top; }
			set { m_Top = value; }
		}
		public float Bottom
		{
			get { return m_Bottom; }
			set { m_Bottom = value; }
		}
		public float Left
		{
			get { return m_Left; }
			set { m_Left = value; }
		}
		public float Right
		{
			get { return m_Right; }
			set { m_Right = value; }
		}
	}

	/// <summary>
	/// One wrapped line; m_PixelWidth drives the alignment shift in ProcessString.
	/// </summary>
	public class CStringData
	{
		public string m_Text = string.Empty;
		public int m_Length;
		public float m_PixelWidth;
	}
	#endregion

	#region Variables..
	public List<CStringData> Strings
	{
		get { return m_Strings; }
	}

	public CharacterData Data
	{
		get { return m_Data; }
		set { m_Data = value; }
	}

	public Texture2D FontTexture
	{
		get { return m_FontTexture; }
	}

	public float ZOverride
	{
		get { return m_ZOverride; }
		set { m_ZOverride = value; Dirty = true; }
	}

	public Vector3 Direction
	{
		get { return this.m_Direction; }
		set { m_Direction = value; }
	}

    public Vector2 SizeScale
    {
        get { return this.m_SizeScale; }
		set { m_SizeScale = value; }
    }


    public _Alignment Alignment
    {
        get { return this.m_Alignment; }
        set { m_Alignment = value; }
    }

    public _ORIGIN LetterOrigin
    {
        get { return this.m_LetterOrigin; }
        set { m_LetterOrigin = value; }
    }

    public Rect TrimArea
    {
        get { return this.m_TrimArea; }
        set { m_TrimArea = value; }
    }

    public Rect PadSize
    {
        get { return this.m_PadSize; }
        set { m_PadSize = value; }
    }

    public bool Flipped
    {
        get { return this.m_Flipped; }
        set { m_Flipped = value; }
    }

    public Material MaterialPtr
    {
        get { return m_Material; }
        set { m_Material = value; }
    }
	
	/// <summary>
	/// Text is compared against this to skip relayout of unchanged text.
	/// </summary>
	public string m_TextString = string.Empty;
	
	/// <summary>
	/// -1 means each glyph uses its own width; any other value is used as the width of every
	/// letter.
	/// </summary>
	public float m_DefaultLetterWidth = -1;
	/// <summary>
	/// Used only as the line height for vertical line spacing, not for quad size.
	/// </summary>
	public float m_DefaultLetterHeight = 32;
	/// <summary>
	/// Each advance is multiplied by this; width sums use only its x component.
	/// </summary>
	Vector3 m_Direction = new Vector3(1, 0, 0);
	Vector2 m_SizeScale = Vector2.one;
	_ORIGIN m_LetterOrigin = _ORIGIN.Center;
	
	CharacterData m_Data = new CharacterData();
	Vector3 m_TempPosition = Vector3.zero;
	Rect m_TrimArea = new Rect(0, 0, 0, 0);
	Rect m_PadSize = new Rect(0, 0, 0, 0);
	/// <summary>
	/// Reference assigns this list by reference, so fonts set up that way share one glyph table.
	/// Entry 0 supplies the width of a space, so the table must not be empty when the text contains
	/// a space.
	/// </summary>
	public List<Letter> m_LetterData = new List<Letter>();

	
	/// <summary>
	/// One entry per built quad, in text order, skipping spaces and characters not in the glyph
	/// table; GetLetter and the other index accessors use this order.
	/// </summary>
	List<Letter> m_StringGraphics = new List<Letter>();

	bool m_Flipped = false;
	#endregion

	#region Functions..
	// +++++++++++++++++++++++++++++++++++++++++++
	// Read in the XML and spit out usable tables of markup
	// +++++++++++++++++++++++++++++++++++++++++++
	public void InitialiseFromXml(string _resource)
	{
		// The image is loaded from _resource with "fontdata" replaced by "fontImage", so
		// "Fonts/big_fontdata" loads "Fonts/big_fontImage". The XML needs root/details with count,
		// imagewidth, imageheight and characters attributes, and one root/characters child per
		// glyph with ascii, size and uv (offset is optional); a missing required attribute throws.
		m_Material = new Material(Shader.Find("Custom/UIShader"));
		TextAsset rgTAtext = (TextAsset)Resources.Load(_resource, typeof(TextAsset));
		MemoryStream rgMSxml = new MemoryStream(rgTAtext.bytes);
		XmlTextReader rgXmlReader = new XmlTextReader(rgMSxml);
			
		XmlDocument rgXmlDD = new XmlDocument();
		rgXmlDD.Load(rgXmlReader);
		
		XmlNode rgXmlRoot = rgXmlDD.SelectSingleNode("root");
		
		string szimage = _resource;
		szimage = szimage.Replace("fontdata", "fontImage");
		m_FontTexture = Resources.Load(szimage, typeof(Texture2D)) as Texture2D;
		if (m_FontTexture != null)
		{
			m_Material.SetTexture("_MainTex", FontTexture);
		}
		else
		{
			// Check if log exists..
			if (Game.Instance.Log != null)
			{
				UnityEngine.Debug.Log("Missing Font Graphic: " + _resource);
			}
		}
		// Glyphs are appended without clearing m_LetterData, so a second call adds duplicates and
		// FindLetter returns the first match.
		XmlNode rgDetailNode = rgXmlRoot.SelectSingleNode("details");
		Data.Amount = int.Parse(rgDetailNode.Attributes["count"].InnerText);
		Data.SheetWidth = int.Parse(rgDetailNode.Attributes["imagewidth"].InnerText);
		Data.SheetHeight = int.Parse(rgDetailNode.Attributes["imageheight"].InnerText);
		Data.UsableCharacters = rgDetailNode.Attributes["characters"].InnerText;

		XmlNode rgCharacterList = rgXmlRoot.SelectSingleNode("characters");
		foreach (XmlNode character in rgCharacterList)
		{
			Letter Get = new Letter();
			Get.Code = int.Parse(character.Attributes["ascii"].InnerText);
			Get.Size = Util.Parse2(character.Attributes["size"].InnerText);

			float flyoffset = 0;
			if (character.Attributes["offset"] != null)
			{
				flyoffset = float.Parse(character.Attributes["offset"].InnerText, CultureInfo.InvariantCulture);
			}
			
			// UV..
			string uv = character.Attributes["uv"].InnerText;
			string[] split = uv.Split(',');
			Get.Left = float.Parse(split[0], CultureInfo.InvariantCulture);
			// The second and fourth uv values are stored as 1 minus themselves: "0.1,0.2,0.3,0.4"
			// gives Left 0.1, Top 0.8, Right 0.3, Bottom 0.6.
			Get.Top = 1f - float.Parse(split[1], CultureInfo.InvariantCulture);
			Get.Right = float.Parse(split[2], CultureInfo.InvariantCulture);
			Get.Bottom = 1f - float.Parse(split[3], CultureInfo.InvariantCulture);
			
			// The optional offset is stored only as a vertical shift.
			Get.Offset = new Vector2(0, flyoffset);
			Get.Graphic = null;
			
			m_LetterData.Add(Get);
		}
		rgXmlReader.Close();
		rgMSxml.Close();
	}

	public void SetMaterial(Material _material, string _resource)
	{
		// Only the material receives this texture; m_FontTexture is left as it was, and a null
		// m_FontTexture still blocks quad building.
		m_Material = _material;
		m_Material.mainTexture = Resources.Load(_resource) as Texture2D;
	}

	/// <summary>
	/// Copies a loaded font's setup instead of parsing the XML again. m_LetterData and m_Data
	/// become the same objects as the source's, and without _uniquematerial the material is shared
	/// too, so SetColour on either font tints both. Scale, wrap width, z and direction are not
	/// copied. m_Dirty is set so the next ProcessString rebuilds.
	/// </summary>
	public void Reference(CLargeBitmapFont _font, bool _uniquematerial = false)
	{
		if (_uniquematerial)
		{
			m_Material = new Material(Shader.Find("Custom/UIShader"));
			m_Material.mainTexture = _font.FontTexture;
		}
		else
		{
			m_Material = _font.m_Material;
		}

		m_FontTexture = _font.FontTexture;
		m_DefaultLetterWidth = _font.m_DefaultLetterWidth;
		m_DefaultLetterHeight = _font.m_DefaultLetterHeight;
		m_Padding = _font.m_Padding;
		m_TextString = _font.m_TextString;
		m_Alignment = _font.m_Alignment;
		m_LetterData = _font.m_LetterData;
		m_Data = _font.m_Data;
		m_PadSize = _font.m_PadSize;

		m_Dirty = true;
	}
	
	// +++++++++++++++++++++++++++++++++++++++++++
	// Search through the letters to find the one concerned..
	// +++++++++++++++++++++++++++++++++++++++++++
	Letter FindLetter(int _code)
	{
		// Linear search returning the first glyph with this code, or null; callers pass a char,
		// which converts to its code.
		int count = m_LetterData.Count;
		Letter value = null;
		for (int i = 0; i < count; i++)
		{
			value = m_LetterData[i];
			if (value.m_Code == _code)
			{
				return value;
			}
		}

		return null;
	}

	public void SetPosition(Vector2 _position)
	{
		// With m_Dirty clear, the ProcessString below only moves the existing quads to the new
		// position.
		Position = _position;

		DirtyPosition = true;
		
		ProcessString();
	}

	public void SetBatchOffset(Vector2 _position)
	{
		// Moves the batch object's transform; the letter quads keep their own positions.
		if (m_Batch != null)
		{
			m_Batch.ObjectPtr.transform.position = _position;
		}
	}
	
	public void SetScale(float _scale)
	{
		Scale = _scale;
		
		Dirty = true;
		
		// This rebuild happens only if m_Dirty is already set; otherwise the quads are just
		// repositioned.
		ProcessString();
	}
	
	// +++++++++++++++++++++++++++++++++++++++++++
	// Work out the total width of the string..
	// +++++++++++++++++++++++++++++++++++++++++++
	public float CalculateStringWidth(string _text)
	{
		// Sums the scaled x advance of each character. A character missing from the glyph table
		// adds nothing. Example with 20-wide glyphs, padding 2, scale 1 and direction x 1: "ab"
		// gives 22 + 22 = 44, and "a" alone gives 20 because single-character text omits padding.
		Letter val = null;
		// Position of current letter..
		float stringwidth = 0;
		float width = 0;
		
		for (int j = 0; j < _text.Length; j++)
		{
			if (_text[j] == ' ')
			{
				// (x*2)/2 equals x, so a space advances by the width of glyph 0 plus padding.
				float f = ((m_LetterData[0].m_Size.x*2f) / 2f + m_Padding) * m_Scale * m_SizeScale.x;
				stringwidth += m_Direction.x * f;
			}
			else
			{
				val = FindLetter(_text[j]);
				if (m_DefaultLetterWidth != -1)
				{
					width = m_DefaultLetterWidth;
				}
				else if (val != null)
				{
					width = val.Size.x;
				}
				else
				{
					width = 16;
				}
				
				float farea = 0f;
				if (val != null)
				{
					if (_text.Length == 1)
					{
						farea = (width) * m_Scale * m_SizeScale.x;
					}
					else
					{
						farea = (width + m_Padding) * m_Scale * m_SizeScale.x;
					}
				}
				
				stringwidth += m_Direction.x * farea;
			}
		}
		
		return stringwidth;
	}
	
	// +++++++++++++++++++++++++++++++++++++++++++
	// Space out the positions for each letter..
	// +++++++++++++++++++++++++++++++++++++++++++
	void CalculateLetterPositions()
	{
		// Break up the string into substrings..
		m_Strings.Clear();
		// stringwidth is the scaled width of the current line, stringwidth_tot the unscaled width
		// of the current word, wordcount the index just after the last space, and laststart the
		// index where the current line begins.
		string data = string.Empty;

		Letter val = null;
		// Position of current letter..
		float width = 0;
		float stringwidth = 0;
		float stringwidth_tot = 0;
		int wordcount = 0;
		int i = 0;
		int laststart = 0;
		
		int fail = 0;

		// Every width in the loop uses the scale on entry, so the single-line shrink at the end
		// does not feed back into the measurement.
		float scale_reset = m_Scale;

		if (m_ForceSingleLineWidth > 0)
		{
			scale_reset = m_Scale;
		}

		float wrap_reset = m_MaxWordWrapWidth;
		
		do
		{
			// Once a word has run past the wrap width, the wrap width is widened by 10 and the
			// same character is tried again without advancing i. The fail counter below stops this
			// from looping forever on a long word. The widening holds for this layout only: the
			// configured width is put back after the loop.
			if (stringwidth_tot > m_MaxWordWrapWidth && m_MaxWordWrapWidth > 0)
			{
				m_MaxWordWrapWidth += 10;
			}
			else
			{
				// Index 0 is read before any length check, so the text must not be empty;
				// ProcessString returns early in that case.
				data += m_TextString[i];
				if (m_TextString[i] == ' ')
				{
					stringwidth_tot = 0;

					if (m_MaxWordWrapWidth > 0)
					{
						// If we have a word wrap width..
						wordcount = i + 1;
					}

					float f = ((m_LetterData[0].m_Size.x*2f) / 2f + m_Padding) * scale_reset * m_SizeScale.x;
					stringwidth += m_Direction.x * f;
				}
				else
				{
					val = FindLetter(m_TextString[i]);

					if (m_DefaultLetterWidth != -1)
					{
						width = m_DefaultLetterWidth;
					}
					else if (val != null)
					{
						width = val.Size.x;
					}
					else
					{
						width = 16;
					}

					float farea = 0f;
					// Currently the back end for meshes sizes them all the same..
					if (val != null)
					{
						if (m_TextString.Length == 1)
						{
							farea = (width) * scale_reset * m_SizeScale.x;
						}
						else
						{
							farea = (width + m_Padding) * scale_reset * m_SizeScale.x;
						}
					}

					stringwidth += m_Direction.x * farea;
					// The word width is unscaled, so the per-word check against the wrap width
					// ignores scale.
					stringwidth_tot += width;
				}

				// A line breaks when the current word still fits (stringwidth_tot) but the running
				// line width (stringwidth) has reached the wrap width. A break is never taken at
				// index 0, nor inside a word that starts the line (wordcount not past laststart):
				// such a word stays whole on its line.
				if (stringwidth_tot <= m_MaxWordWrapWidth && m_MaxWordWrapWidth > 0 && stringwidth >= m_MaxWordWrapWidth && wordcount > laststart)
				{
					if (m_TextString[i] != ' ' && i > 0)
					{
						// Rewinds to the space before the current word; the i++ below then
						// restarts at the word's first letter on the new line. Example: "hello
						// world", 10-wide letters and spaces, wrap 100: the width reaches 100 at
						// the second 'l' of "world" (i 9), i becomes 5, the line "hello" is cut,
						// and layout resumes at 'w' (i 6).
						i = wordcount-1;
					}
					if (i > 0)
					{
						CStringData StringData = new CStringData();
						// One leading and one trailing space are trimmed from the line before it
						// is measured again with CalculateStringWidth.
						StringData.m_Text = m_TextString.Substring(laststart, i - laststart);
						if (StringData.m_Text[0] == ' ')
						{
							StringData.m_Text = StringData.m_Text.Remove(0, 1);
						}
						if (StringData.m_Text[StringData.m_Text.Length-1] == ' ')
						{
							StringData.m_Text = StringData.m_Text.Remove(StringData.m_Text.Length-1, 1);
						}
						StringData.m_Length = StringData.m_Text.Length;
						StringData.m_PixelWidth = CalculateStringWidth(StringData.m_Text);
						m_Strings.Add(StringData);
						
						stringwidth = 0;
						
						data = string.Empty;
						
						laststart = wordcount;
						
						stringwidth_tot = 0;
					}
				}
				i++;
			}
			fail ++;
			// Every pass counts, widening passes included, so layout stops after 150 passes and
			// everything from laststart becomes the last line.
			if (fail >= 150)
			{
				Util.Log(this, "Failed String: "+m_TextString);
				i = m_TextString.Length;
			}
		} while (i < m_TextString.Length);

		// Restores the configured wrap width after the temporary widening.
		m_MaxWordWrapWidth = wrap_reset;
		
		// Rest of string..
		CStringData StringData2 = new CStringData();
		// The last line is not trimmed, and its width is the running stringwidth, trailing padding
		// included.
		StringData2.m_Text = m_TextString.Substring(laststart, m_TextString.Length - laststart);
		StringData2.m_Length = StringData2.m_Text.Length;
		if (m_ForceSingleLineWidth > 0 && stringwidth > m_ForceSingleLineWidth)
		{
			m_Scale = (m_ForceSingleLineWidth / stringwidth) * m_Scale;
			StringData2.m_PixelWidth = stringwidth * (m_ForceSingleLineWidth / stringwidth);
		}
		else
		{
			StringData2.m_PixelWidth = stringwidth;
		}
		m_Strings.Add(StringData2);
	}
	
	// +++++++++++++++++++++++++++++++++++++++++++
	// Calculate the UV and the positions..
	// +++++++++++++++++++++++++++++++++++++++++++
	void ProcessString()
	{
		// Empty text returns at once, leaving the quads of the previous text in place.
		if (m_TextString.Length <= 0) { return; }

		m_Material.SetColor("_Color", Colour);

		if (m_Dirty)
		{
			// Old quads are deleted only while a UIQuadManager exists; the list is cleared either
			// way.
			for (int i = 0; i < m_StringGraphics.Count; i++)
			{
				if (UIQuadManager.Instance != null)
				{
					if (m_StringGraphics[i].Graphic != null)
					{
						UIQuadManager.Instance.Delete(m_StringGraphics[i].Graphic);
						m_StringGraphics[i].Graphic = null;
					}
				}
			}
			m_StringGraphics.Clear();
		}

		Letter bmLetter = null;
		
		Vector2 vpos = Position + OffsetPosition;
		
		if (m_Dirty)
		{
			CalculateLetterPositions();
		}
		
		// The default is the first..		
		if (m_Dirty)
		{
			m_PixelStringWidth = m_Strings[0].m_PixelWidth;
		}
		Letter oldLetter = null;
		
		Letter old_graphic = null;
		
		float width = 0f;
		
		int letterID = 0;
		
		Vector3 lPos = (Vector3)vpos;

		// Each line is shifted by its own width: a 120-wide line moves 60 left when centred and
		// 120 left when right aligned, then moves down by its index times (height + gap).
		for (int count = 0; count < m_Strings.Count; count++)
		{
			lPos = (Vector3)vpos;
			// Select the alignment type..
			if (m_Alignment == _Alignment.CENTER)
			{
				lPos.x -= m_Strings[count].m_PixelWidth / 2f;
			}
			else if (m_Alignment == _Alignment.LEFT)
			{
	
			}
			else if (m_Alignment == _Alignment.RIGHT)
			{
				lPos.x -= m_Strings[count].m_PixelWidth;
			}
			lPos.y += (count * (m_DefaultLetterHeight+m_HeightGap));
				
			for (int i = 0; i < m_Strings[count].m_Text.Length; i++)
			{	
				// A clean pass reuses m_StringGraphics by letterID, which counts only letters that
				// own a quad. This only matches when the same text was laid out by the previous
				// dirty pass.
				if (m_Dirty)
				{
					old_graphic = new Letter();
					bmLetter = FindLetter(m_Strings[count].m_Text[i]);
				}
				else
				{
					if (letterID < m_StringGraphics.Count)
					{
						bmLetter = m_StringGraphics[letterID];
					}
					if (m_Strings[count].m_Text[i] == ' ')
					{
						bmLetter = null;
					}
				}
				
				// With no default width and no glyph, width keeps its previous value.
				if (m_DefaultLetterWidth != -1)
				{
					width = m_DefaultLetterWidth;
				}
				else if (bmLetter != null)
				{
					width = bmLetter.Size.x;
				}
				
				// Without the font image (a missing one is only logged at load) no letter quad
				// can be built.
				bool failed = (m_FontTexture == null);

				// A letter's own half width plus padding is added before it is placed, and the
				// previous letter's half width plus padding after. With 20-wide glyphs and padding
				// 2 from x 0: the first centre is 12, the second 12 + 12 + 12 = 36.
				if (m_Strings[count].m_Text[i] == ' ')
				{
					float fadvance = ((m_LetterData[0].m_Size.x*2f) / 2f + m_Padding) * m_Scale * m_SizeScale.x;
					lPos.x += m_Direction.x * fadvance;
					lPos.y += m_Direction.y * fadvance;
				}
				else
				{
					try
					{
						float fadvance = (width / 2f + m_Padding) * m_Scale * m_SizeScale.x;
						lPos.x += m_Direction.x * fadvance;
						lPos.y += m_Direction.y * fadvance;
					}
					catch
					{
						Util.Log(this, "ERROR");
					}
				}
				
				if (bmLetter != null && failed == false)
				{
					if (m_Dirty)
					{
						if (old_graphic.Graphic == null)
						{
							old_graphic.Graphic = Util.BuildQuad("Letter", m_Material, FontTexture, m_ZOverride, _ORIGIN.Center);
		
							// The negative height flips the quad vertically; OriginalSize adds the
							// pixel padding from m_PadSize.
							old_graphic.Graphic.Size = new Vector2(bmLetter.Size.x * bmLetter.Scale * m_SizeScale.x, -bmLetter.Size.y * m_SizeScale.y);
							old_graphic.Graphic.OriginalSize = old_graphic.Graphic.Size + new Vector2(m_PadSize.xMin+m_PadSize.width, m_PadSize.yMin+m_PadSize.height);
							
							old_graphic.Graphic.GlobalScale = Scale;
			
							old_graphic.Graphic.Colour = Colour;
							
							old_graphic.Graphic.RotationAngle = m_Angle;
							
							old_graphic.Size = bmLetter.Size;
						}
						
						old_graphic.m_Left = bmLetter.Left;
						old_graphic.m_Right = bmLetter.Right;
						old_graphic.m_Top = bmLetter.Top;
						old_graphic.m_Bottom = bmLetter.Bottom;

						// Extend by padding..
						float xpadfactor = 1f / (float)m_FontTexture.width;
						float ypadfactor = 1f / (float)m_FontTexture.height;
						old_graphic.Graphic.SetUV(bmLetter.Left - (m_PadSize.xMin * xpadfactor), bmLetter.Top - (m_PadSize.yMin * ypadfactor), bmLetter.Right + (m_PadSize.width * xpadfactor), bmLetter.Bottom + (m_PadSize.height * ypadfactor));
						
						old_graphic.Graphic.Origin = m_LetterOrigin;
						
						// Only letters that got a quad enter m_StringGraphics, which keeps
						// letterID aligned with it.
						m_StringGraphics.Add(old_graphic);
					}
					letterID ++;
				}
				
				float fadvance2 = 0f;
				if (m_DefaultLetterWidth != -1)
				{
					fadvance2 = ((m_DefaultLetterWidth/2f) + m_Padding) * m_Scale * m_SizeScale.x;
				}
				else
				{
					if (oldLetter != null)
					{
						fadvance2 = (oldLetter.Size.x / 2f + m_Padding) * m_Scale * m_SizeScale.x;
					}
				}
				
				lPos.x += m_Direction.x * fadvance2;
				lPos.y += m_Direction.y * fadvance2;
				
				if (!m_Dirty)
				{
					if (bmLetter != null)
					{
						if (bmLetter.Graphic != null)
						{
							m_TempPosition = lPos;
							m_TempPosition.z = m_ZOverride;
							bmLetter.Graphic.Position = m_TempPosition;
							
							bmLetter.Graphic.DirtyPosition = true;
						}
					}
				}
				else
				{
					if (old_graphic != null)
					{
						if (old_graphic.Graphic != null)
						{
							m_TempPosition = lPos;
							m_TempPosition.z = m_ZOverride;
							old_graphic.Graphic.Position = m_TempPosition;
							
							old_graphic.Graphic.DirtyPosition = true;
						}
					}
				}
				
				oldLetter = bmLetter;
			}
		}
		
		// Finally recalculate the batch..
		if (m_Batch == null)
		{
			// The batch name is set from the current text only here; later texts keep it.
			m_Batch = UIQuadBatcher.Instance.Add("QuadBatch_Text_"+m_TextString, m_Material);
			m_Batch.ExternalyBuilt = true;
			m_Batch.ObjectPtr.name = "QuadBatch_Text_"+m_TextString;
		}
		
		if (m_Dirty)
		{
			// The batch is rebuilt only on dirty passes; clean passes rely on each quad's
			// DirtyPosition.
			BuildBatch();
		}
		
		m_Dirty = false;
	}
	
	// +++++++++++++++++++++++++++++++++++++++++++
	// Shift around..
	// +++++++++++++++++++++++++++++++++++++++++++
	public void Offset(Vector2 _offset)
	{
		// Sets each quad's offset and marks it dirty; the batch is not rebuilt here.
		for(int i = 0; i < m_StringGraphics.Count; i ++)
		{
			m_StringGraphics[i].Graphic.Offset = _offset;
			m_StringGraphics[i].Graphic.Dirty = true;
		}
	}
	
	public void Text(string _text, bool _forceupdate = true)
	{
		// Unchanged text returns without layout; ForceUpdate relays the same text.
		if (_text == m_TextString)
		{
			return;
		}
		
		m_Dirty = true;
		
		m_TextString = _text;
		
		ProcessString();
	}
	// +++++++++++++++++++++++++++++++++++++++++++
	// Take the letters and optimize their rendering into one draw call..
	// +++++++++++++++++++++++++++++++++++++++++++
	public void BuildBatch()
	{
		// Only clear active batch..
		m_Batch.Clear();
		// Iterate through the letter graphics..
		int i;
		Letter bmLetter;

		// m_Batch must already exist; ProcessString creates it before calling this.
		int count = m_StringGraphics.Count;
		
		for (i = 0; i < count; i++)
		{
			
			bmLetter = m_StringGraphics[i];
			if (bmLetter.m_Graphic != null)
			{
				// Each quad's arrays are computed before it is added to the batch.
				UIQuadManager.Instance.CalcQuadArrays(bmLetter.Graphic);
				m_Batch.Add(bmLetter.m_Graphic);
			}
		}
		
		m_Batch.m_Dirty = true;
	}

	
	// +++++++++++++++++++++++++++++++++++++++++++
	// Force a redraw of the text..
	// +++++++++++++++++++++++++++++++++++++++++++
	public void ForceUpdate(bool _dirty = true)
	{
		// Passing false only repositions the existing quads.
		m_Dirty = _dirty;
		
		ProcessString();
	}
	
	public void CheckRenderArea()
	{
		// A trim area of zero size turns trimming off.
		if (m_TrimArea.width == 0 && m_TrimArea.height == 0)
		{
			return;
		}
		
		Letter bmLetter = null;
		for (int j = 0; j < m_StringGraphics.Count; j++)
		{
			bmLetter = m_StringGraphics[j];
			// The bounds are inclusive and tested against each quad's position. A letter inside is
			// set to scale 1, not the font's Scale, and a letter outside to 0.
			if (bmLetter.Graphic.Position.x >= m_TrimArea.xMin && bmLetter.Graphic.Position.x <= m_TrimArea.xMax && bmLetter.Graphic.Position.y >= m_TrimArea.yMin && bmLetter.Graphic.Position.y <= m_TrimArea.yMax)
			{
				bmLetter.Graphic.GlobalScale = 1;
			}
			else
			{
				bmLetter.Graphic.GlobalScale = 0;
			}
		}
	}
	
	public override void Render(bool _processanim)
	{
		// Relays out while Dirty is set, unless IgnoreDirtyFlag is on.
		if (Dirty == true && IgnoreDirtyFlag == false)
		{
			ProcessString();
			Dirty = false;
		}
	}
	
	public void Hide()
	{
		// With a batch, only its object is deactivated and the quads are kept; without one, the
		// quads are deleted but stay in m_StringGraphics.
		if (m_Batch != null)
		{
			m_Batch.ObjectPtr.SetActive(false);
		}
		else
		{
			if (UIQuadManager.Instance != null)
			{
				foreach (Letter lt in m_StringGraphics)
				{
					UIQuadManager.Instance.Delete(lt.Graphic);
				}
			}
		}
	}
	
	public void Show()
	{
		// Without a batch, each quad's scale is reset and the text is rebuilt.
		if (m_Batch != null)
		{
			if (m_Batch.ObjectPtr != null)
			{
				m_Batch.ObjectPtr.SetActive(true);
			}
		}
		else
		{
			if (UIQuadManager.Instance != null)
			{
				foreach (Letter lt in m_StringGraphics)
				{
					lt.Graphic.m_GlobalScale = m_Scale;
				}
				ForceUpdate(true);
				Dirty = true;
			}
		}
	}
	
	public void Destroy()
	{
		// m_StringGraphics and m_Batch are nulled, so the instance must not be laid out, tinted or
		// shown again afterwards.
		if (m_StringGraphics != null)
		{
			foreach (Letter lt in m_StringGraphics)
			{
				UIQuadManager.Instance.Delete(lt.Graphic);
				lt.Graphic = null;
			}
			m_StringGraphics = null;
		}
		if (m_Batch != null)
		{	
			UIQuadBatcher.Instance.Destroy(m_Batch, true);
			m_Batch = null;
		}
	}
	
	// ++++++++++++++++++++++++++++
	// Tint..
	// ++++++++++++++++++++++++++++
	public void SetColour(float _red, float _green, float _blue, float _alpha)
	{
		// Both the material colour and each quad's colour are set. With a shared material, fonts
		// set up through Reference change too.
		m_Colour.r = _red;
		m_Colour.g = _green;
		m_Colour.b = _blue;
		m_Colour.a = _alpha;
		
		m_Material.SetColor("_Color", m_Colour);
		
		// If it's created as graphics solutions.. we need to do the following
		Letter bmLetter = null;
		int count = m_StringGraphics.Count;
		for (int i = 0; i < count; i++)
		{
			bmLetter = m_StringGraphics[i];
			if (bmLetter.Graphic != null)
			{
				bmLetter.Graphic.Colour = m_Colour;
			}
		}
	}
	
	public void SetAlpha(float _alpha)
	{
		// Only alpha changes; the stored RGB is kept.
		m_Colour.a = _alpha;
		
		m_Material.SetColor("_Color", m_Colour);
		
		// If it's created as graphics solutions.. we need to do the following
		Letter bmLetter = null;
		int count = m_StringGraphics.Count;
		for (int i = 0; i < count; i++)
		{
			bmLetter = m_StringGraphics[i];
			if (bmLetter.Graphic != null)
			{
				bmLetter.Graphic.Colour = m_Colour;
			}
		}
	}
	
	public void SetDetails(string _text, Vector2 _position, float _scale, float _padding, _Alignment _alignment, float _zoverride)
	{
		// These are set first so the layout below uses them. SetPosition runs ProcessString with
		// the old text, and Text then relays out only if _text differs.
		m_Scale = _scale;
		m_Padding = _padding;
		m_Alignment = _alignment;
		
		m_ZOverride = _zoverride;
		
		SetPosition(_position);
		Text(_text, true);
	}
	
	public UIQuadObject GetLetterQuad(int _id)
	{
		// Indices follow m_StringGraphics, so in "a b" index 1 is 'b'.
		return m_StringGraphics[_id].Graphic;
	}
	public Letter GetLetter(int _id)
	{
		return m_StringGraphics[_id];
	}

	public void LetterScaleOverride(int _id, float _scale)
	{
		// This per-letter override lasts until the next dirty rebuild replaces the quads.
		m_StringGraphics[_id].Graphic.GlobalScale = _scale;
	}
	
	public void LetterAlpha(int _id, float _alpha)
	{
		// This per-letter alpha lasts until the next dirty rebuild replaces the quads.
		m_StringGraphics[_id].Graphic.Alpha = _alpha;
	}
	
	public void ModifyAnchor(_ORIGIN _anchor)
	{
		int i = 0;
		int j = m_StringGraphics.Count;
		// Passes the anchor to each existing quad's AspectFit.
		while (i < j)
		{
			m_StringGraphics[i].Graphic.AspectFit(_anchor, false, false);
			i ++;
		}
	}

    public void PadLetters(int _left, int _top, int _right, int _bottom)
    {
        // The Rect holds left, top, right and bottom pixel padding, so width and height mean right
        // and bottom padding. It only applies to quads built on the next dirty pass.
        m_PadSize = new Rect(_left, _top, _right, _bottom);
    }
	#endregion
}
