/*
 * Holds inspector-filled text entries by name and returns each one's text in the current language
 * reported by CLocalization. Get finds the entry, and GetCorrectStringFromLanguage picks a
 * translation or falls back to the entry's default text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class CLocalizedStrings : MonoBehaviour
{
	[Serializable]
	public class CLocalisedText
	{
		public string m_DefaultText = string.Empty;
		public SystemLanguage m_Language = SystemLanguage.Unknown;
	}
	
	[Serializable]
	public class CTextString
	{
		public string m_StringName = string.Empty;
		public string m_DefaultText = string.Empty;
		public List<CLocalisedText> m_Strings = new List<CLocalisedText>();
	}
	
	private static CLocalizedStrings m_Instance = null;
	public static CLocalizedStrings Instance
	{
		get{return m_Instance;}
	}
	
	public List<CTextString> m_Strings = new List<CTextString>();

	// Use this for initialization
	void Start ()
	{
		m_Instance = this;
	}
	
	public string Get(string _stringname)
	{
		int _count = m_Strings.Count;
		for(int i=0;i<_count;i++)
		{
			// Together with the length check, this gives whole-name matching that ignores case; an
			// unknown name yields "NONE".
			if(m_Strings[i].m_StringName.IndexOf(_stringname,System.StringComparison.OrdinalIgnoreCase) != -1)
			{
				if(m_Strings[i].m_StringName.Length == _stringname.Length)
				{
					return GetCorrectStringFromLanguage(m_Strings[i]);
				}
			}
		}
		return "NONE";
	}
	
	public string GetCorrectStringFromLanguage(CTextString _textstring)
	{
		string _startlang = CLocalization.Instance.GetCurrentLanguage();
		string _resultstring = string.Empty;
		
		int _count = _textstring.m_Strings.Count;
		// The inner break only leaves the switch, so the loop continues and the last matching
		// translation wins. English always ends with the default text: directly for "en-us", and
		// through the fallback below otherwise. Languages without a case fall back too.
		for(int i=0; i<_count;i++)
		{
			switch(_startlang)
			{
			
			case "English":
				
				if(CLocalization.Instance.CurrentCode == "en-us")
				{
					
					_resultstring = _textstring.m_DefaultText;
					break;	
				}
			break;
			
			case "French":
				if(_textstring.m_Strings[i].m_Language == SystemLanguage.French)
				{
					
					_resultstring = _textstring.m_Strings[i].m_DefaultText;
					break;	
				}
			break;
			
			case "German":
				if(_textstring.m_Strings[i].m_Language == SystemLanguage.German)
				{
					
					_resultstring = _textstring.m_Strings[i].m_DefaultText;
					break;	
				}
			break;
			
			case "Italian":
				if(_textstring.m_Strings[i].m_Language == SystemLanguage.Italian)
				{
					
					_resultstring = _textstring.m_Strings[i].m_DefaultText;
					break;	
				}
			break;
			
			case "Spanish":
				if(_textstring.m_Strings[i].m_Language == SystemLanguage.Spanish)
				{
					
					_resultstring = _textstring.m_Strings[i].m_DefaultText;
					break;	
				}
			break;
			
			case "Swedish":
				if(_textstring.m_Strings[i].m_Language == SystemLanguage.Swedish)
				{
					
					_resultstring = _textstring.m_Strings[i].m_DefaultText;
					break;	
				}
			break;
			
			case "Norwegian":
				if(_textstring.m_Strings[i].m_Language == SystemLanguage.Norwegian)
				{
					
					_resultstring = _textstring.m_Strings[i].m_DefaultText;
					break;	
				}
			break;
			
			
			}
		}
		// This also covers entries with no translations, where the loop never runs.
		if(_resultstring.Length == 0)
		{
			_resultstring = _textstring.m_DefaultText;
		}
		return _resultstring;
	}
}
