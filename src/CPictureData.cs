/*
 * Describes one picture in a pack: its name, level, a used flag, a download flag, raw picture
 * bytes and a name for each language. GetCorrectTitleFromLanguage picks the name for the language
 * CLocalization reports and falls back to Name when that entry is empty.
 */
using System.Xml.Serialization;
using UnityEngine;
using Parse;

public class CPictureData
{
    private string m_Name = string.Empty;
    private int m_Level;
    private bool m_Used;
    /// <summary>
    /// Starts true, whereas the other flags start false.
    /// </summary>
    private bool m_AnyPicturesToDownload = true;
    /// <summary>
    /// Null until a caller assigns bytes; this class never fills it itself.
    /// </summary>
    private byte[] m_PictureData;

    /// <summary>
    /// Localized names default to empty strings, so the length check in GetCorrectTitleFromLanguage
    /// falls back to Name instead of reading a null.
    /// </summary>
    private string m_de = string.Empty;
    private string m_enus = string.Empty;
    private string m_es = string.Empty;
    private string m_fr = string.Empty;
    private string m_it = string.Empty;
    private string m_sv = string.Empty;
    private string m_nb = string.Empty;

    public CPictureData()
    {
    }

    public string Name
    {
        get { return m_Name; }
        set { m_Name = value; }
    }

    public int Level
    {
        get { return m_Level; }
        set { m_Level = value; }
    }

    public bool Used
    {
        get { return m_Used; }
        set { m_Used = value; }
    }

    public bool AnyPicturesToDownload
    {
        get { return m_AnyPicturesToDownload; }
        set { m_AnyPicturesToDownload = value; }
    }

    public byte[] PictureData
    {
        get { return m_PictureData; }
        set { m_PictureData = value; }
    }

    public string DE
    {
        get { return m_de; }
        set { m_de = value; }
    }

    public string ENUS
    {
        get { return m_enus; }
        set { m_enus = value; }
    }

    public string ES
    {
        get { return m_es; }
        set { m_es = value; }
    }

    public string FR
    {
        get { return m_fr; }
        set { m_fr = value; }
    }

    public string IT
    {
        get { return m_it; }
        set { m_it = value; }
    }

    public string SV
    {
        get { return m_sv; }
        set { m_sv = value; }
    }

    public string NB
    {
        get { return m_nb; }
        set { m_nb = value; }
    }

    /// <summary>
    /// Works like the pack-level title lookup: English keeps Name unless the code is en-us, and
    /// languages the switch does not name also keep Name. Example: Swedish active with SV set to
    /// "Katt" returns "Katt"; with SV empty it returns Name.
    /// </summary>
    public string GetCorrectTitleFromLanguage()
    {
        string DisplayText = m_Name;

        switch (CLocalization.Instance.GetCurrentLanguage())
        {
            case "English":
                string tempcode = CLocalization.Instance.CurrentCode.ToLower();
                if (tempcode == "en-us")
                {
                    DisplayText = m_enus;
                }
                break;
            case "French":
                DisplayText = m_fr;
                break;
            case "German":
                DisplayText = m_de;
                break;
            case "Italian":
                DisplayText = m_it;
                break;
            case "Spanish":
                DisplayText = m_es;
                break;
            case "Norwegian":
                DisplayText = m_nb;
                break;
            case "Swedish":
                DisplayText = m_sv;
                break;
        }
        if (DisplayText.Length == 0)
        {
            DisplayText = m_Name;
        }
        return DisplayText;
    }
}
