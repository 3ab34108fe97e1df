/*
 * Holds one picture pack: its id, timing, level, version and localized titles and descriptions as
 * public fields, plus an in-memory list of CPictureData entries. AddPicture appends entries, Mix
 * passes the list to Util.ShuffleList, and Clear empties it. PictureData hands out that same live
 * list, so PictureCount reflects any change a caller makes to it. IsPictureAllowed and
 * GetCorrectTitleFromLanguage ask CLocalization.Instance for the current language on every call,
 * so their answers follow whichever language is active at that moment.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Parse;

public class CPackData
{
    /// <summary>
    /// Starts at -1 until a real id is assigned; CUserData.GetHighestGoldPack compares this field
    /// with the ids in the player's gold list.
    /// </summary>
    public int m_PackID = -1;
    public int m_PackIDOffset;
    /// <summary>
    /// Default of 60 unless something overwrites it; the InitialTime property reads and writes this
    /// same field.
    /// </summary>
    public int m_InitialTime = 60;
    public int m_Version = 1;
    public string m_PackTitle = string.Empty;
    /// <summary>
    /// Read by CUserData.GetHighestGoldPack, which keeps the largest CalculatedLevel among matching
    /// gold packs with ids below 1000.
    /// </summary>
    public int m_CalculatedLevel;
    public int m_Level;
    public string m_UpdatedAt = string.Empty;
    public int m_Booster;
    public int m_Order;
    public string m_deDescription = string.Empty;
    public string m_enDescription = string.Empty;
    public string m_enusDescription = string.Empty;
    public string m_esDescription = string.Empty;
    public string m_frDescription = string.Empty;
    public string m_itDescription = string.Empty;
    public string m_nbDescription = string.Empty;
    public string m_svDescription = string.Empty;
    /// <summary>
    /// One title per language. GetCorrectTitleFromLanguage falls back to m_PackTitle when the
    /// chosen title is empty, which is why these start as empty strings rather than null.
    /// </summary>
    public string m_deTitle = string.Empty;
    public string m_enTitle = string.Empty;
    public string m_enusTitle = string.Empty;
    public string m_esTitle = string.Empty;
    public string m_frTitle = string.Empty;
    public string m_itTitle = string.Empty;
    public string m_nbTitle = string.Empty;
    public string m_svTitle = string.Empty;
    public string m_LanguagesAvailable = string.Empty;
    
    /// <summary>
    /// Returned by reference through PictureData, so a caller that edits the returned list edits
    /// this one.
    /// </summary>
    private List<CPictureData> m_PictureData = new List<CPictureData>();

    private bool m_Embedded;
    private bool m_Error;
    private bool m_DoWeHavePictureData;
    private bool m_Loaded;

    public CPackData()
    {        
    }

    public bool Embedded
    {
        get { return m_Embedded; }
        set { m_Embedded = value; }
    }

    public bool Error
    {
        get { return m_Error; }
        set { m_Error = value; }
    }

    public bool DoWeHavePictureData
    {
        get { return m_DoWeHavePictureData; }
        set { m_DoWeHavePictureData = value; }
    }

    public bool Loaded
    {
        get { return m_Loaded; }
        set { m_Loaded = value; }
    }

    public int CalculatedLevel
    {
        get { return m_CalculatedLevel; }
        set { m_CalculatedLevel = value; }
    }

    public int Level
    {
        get { return m_Level; }
        set { m_Level = value; }
    }

    public int InitialTime
    {
        get { return m_InitialTime; }
        set { m_InitialTime = value; }
    }

    public int Booster
    {
        get { return m_Booster; }
        set { m_Booster = value; }
    }

    public int Order
    {
        get { return m_Order; }
        set { m_Order = value; }
    }

    public int Version
    {
        get { return m_Version; }
        set { m_Version = value; }
    }

    public string PackTitle
    {
        get { return m_PackTitle; }
        set { m_PackTitle = value; }
    }

    public string UpdatedAt
    {
        get { return m_UpdatedAt; }
        set { m_UpdatedAt = value; }
    }

    public int PictureCount
    {
        get { return m_PictureData.Count; }
    }

    public int GetPackID()
    {
        return m_PackID;
    }

    public List<CPictureData> PictureData
    {
        get { return m_PictureData; }
    }

    /// <summary>
    /// Removes only the pictures; the id, titles and flags keep their values.
    /// </summary>
    public void Clear()
    {
        m_PictureData.Clear();
    }    

    /// <summary>
    /// Returns false when the current language's column holds exactly "+"; any other value,
    /// including an empty one, allows the picture. Example: with French active and _french == "+",
    /// the picture is rejected even if every other column is empty. Languages the switch does not
    /// name always get true.
    /// </summary>
    public bool IsPictureAllowed(string _name, string _french, string _italian, string _spanish, string _german, string _norwegian, string _swedish, string _us)
    {
        switch (CLocalization.Instance.GetCurrentLanguage())
        {
            case "English":
                string code = CLocalization.Instance.CurrentCode.ToLower();
                // Under en-us the _us column is the one checked, and under any other English
                // code the _name column, as in the title lookup.
                if (code == "en-us")
                {
                    if (_us == "+")
                    {
                        return false;
                    }
                }
                else
                {
                    if (_name == "+")
                    {
                        return false;
                    }
                }                
                break;
            case "French":
                if (_french == "+")
                {
                    return false;
                }
                break;
            case "German":
                if (_german == "+")
                {
                    return false;
                }
                break;
            case "Italian":
                if (_italian == "+")
                {
                    return false;
                }
                break;
            case "Spanish":
                if (_spanish == "+")
                {
                    return false;
                }
                break;
            case "Swedish":
                if (_swedish == "+")
                {
                    return false;
                }
                break;
            case "Norwegian":
                if (_norwegian == "+")
                {
                    return false;
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Creates an entry with only Name set and appends it. The returned object is the one now at
    /// the end of the list, so the caller can fill in the remaining fields through it.
    /// </summary>
    public CPictureData AddPicture(int _level, string _name)
    {
        CPictureData picture = new CPictureData();
        picture.Name = _name;        
        m_PictureData.Add(picture);
        return m_PictureData[m_PictureData.Count - 1];
    }

    public void Mix()
    {
        // An empty list returns before anything is logged.
        if (m_PictureData.Count == 0) return;

        Util.Log(this, "Mixing Picture List");

        // The pack's own list object is passed, so any reordering done by Util.ShuffleList applies
        // to m_PictureData directly.
        Util.ShuffleList(m_PictureData, 100);
    }

    /// <summary>
    /// Starts from the base title, swaps in the field for the active language, then restores the
    /// base title if that field is empty. English under any code other than en-us keeps
    /// m_PackTitle. Example: German active with m_deTitle empty returns m_PackTitle; with m_deTitle
    /// "Tiere" it returns "Tiere".
    /// </summary>
    public string GetCorrectTitleFromLanguage()
    {
        string DisplayText = m_PackTitle;

        switch (CLocalization.Instance.GetCurrentLanguage())
        {
            case "English":
                string tempcode = CLocalization.Instance.CurrentCode.ToLower();
                if (tempcode == "en-us")
                {
                    DisplayText = m_enusTitle;
                }
                break;
            case "French":
                DisplayText = m_frTitle;
                break;
            case "German":
                DisplayText = m_deTitle;
                break;
            case "Italian":
                DisplayText = m_itTitle;
                break;
            case "Spanish":
                DisplayText = m_esTitle;
                break;
            case "Norwegian":
                DisplayText = m_nbTitle;
                break;
            case "Swedish":
                DisplayText = m_svTitle;
                break;
        }
        if (DisplayText.Length == 0)
        {
            DisplayText = m_PackTitle;
        }
        return DisplayText;        
    }
}
