/*
 * Works out the device language once and reduces it to a lowercase code that other code compares
 * against. On the first FixedUpdate it reads the Android default locale's country name and takes
 * the forced language or else the system language. It looks that language up in the
 * inspector-filled m_Languages list for its abbreviation, and the country names "United States"
 * and "United Kingdom" then override the code. A forced language found in the list finally
 * replaces both the name and the code.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class CLocalization : MonoBehaviour
{
	[Serializable]
	public class CLanguages
	{
		public SystemLanguage m_Language = SystemLanguage.Unknown;
		public string m_Abbreviation = string.Empty;
		public string m_ActualLanguageString = string.Empty;
	}
	
	
	private static CLocalization m_Instance = null;
	public static CLocalization Instance
	{
		get{return m_Instance;}
	}
	
	public SystemLanguage m_ForcedLanguage = SystemLanguage.Unknown;
	
	public List<CLanguages> m_Languages = new List<CLanguages>();
	
	// Variables
	string m_CurrentLanguage = string.Empty;
	string m_CurrentCode = string.Empty;
	
	string m_ForcedLanguageString = string.Empty;
	string m_ActualSystemLanguage = string.Empty;
	string m_SystemUnknown = string.Empty;
	
	bool m_Initialised = false;
	
	public string CurrentLanguage
	{
		get{return m_CurrentLanguage;}
	}
	public string CurrentCode
	{
		get{return m_CurrentCode;}
	}
	// Use this for initialization
	void Start ()
	{
		m_Instance = this;
		m_Initialised = false;
	}
	
	void FixedUpdate()
	{
		if(m_Initialised == false)
		{
			AndroidJavaClass unityLocalClass = new AndroidJavaClass("java/util/Locale"); 
			AndroidJavaObject defaultLocal = unityLocalClass.CallStatic<AndroidJavaObject>("getDefault"); 
			
			// Country Name ( getDisplayCountry() ) ;
			string countrycode = defaultLocal.Call<string>("getDisplayCountry", defaultLocal);
			defaultLocal.Dispose();
			unityLocalClass.Dispose();
			Util.Log(this,"SystemLanguage: "+countrycode);
		
			m_ForcedLanguageString = m_ForcedLanguage.ToString();
			m_ActualSystemLanguage = Application.systemLanguage.ToString();
			m_SystemUnknown = SystemLanguage.Unknown.ToString();
		
			
			m_CurrentLanguage = GetCurrentLanguage();
			Util.Log(this,"Current Language: "+m_CurrentLanguage);
			CLanguages _languages =  GetLanguageDataFromSystemLanguage(m_CurrentLanguage);
			if( _languages != null)
			{
				m_CurrentCode = _languages.m_Abbreviation;
			}	
			Util.Log(this,"Current Code: "+m_CurrentCode);
			if(countrycode == "United States")
			{
				m_CurrentCode = "en-us";
				Util.Log(this,"[ ACTUALSYSTEMLANGUAGE ] : United States English");
				
			}
			if(countrycode == "United Kingdom")
			{
				m_CurrentCode = "en";
				Util.Log(this,"[ ACTUALSYSTEMLANGUAGE ] : UK English");
				
			}
			
			// Lowercased so that IsCurrentLanguageWithinList and the "en-us" test in
			// CLocalizedStrings see a fixed case.
			m_CurrentCode = m_CurrentCode.ToLower();
			for(int i=0; i<m_Languages.Count; i++)
			{
				m_Languages[i].m_ActualLanguageString = m_Languages[i].m_Language.ToString();
			}
			if(m_ForcedLanguage != SystemLanguage.Unknown)
			{
				m_CurrentLanguage = m_ForcedLanguage.ToString();
				// A forced language missing from m_Languages keeps the system language's code.
				_languages = GetLanguageDataFromSystemLanguage(m_CurrentLanguage);
				if( _languages != null)
				{
					m_CurrentCode = _languages.m_Abbreviation;
				}
			}
			m_Initialised = true;
		}
	}
	
	/// <summary>
	/// Before the first FixedUpdate, both compared strings are still empty, so this returns the
	/// still-empty m_ActualSystemLanguage.
	/// </summary>
	public string GetCurrentLanguage()
	{
		
		if(m_ForcedLanguageString != m_SystemUnknown)
		{
			return m_ForcedLanguageString;
		}
		
		return m_ActualSystemLanguage;
	}
	
	public string[] LanguagesCode(CLanguages _language)
	{
		return _language.m_Abbreviation.Split(',');
	}
	
	/// <summary>
	/// An empty list accepts every language. The length test plus the case-insensitive search
	/// amount to full equality per comma-separated item: with code "en-us", the item "en" is
	/// rejected but "EN-US" matches.
	/// </summary>
	public bool IsCurrentLanguageWithinList(string _languages)
	{
		if(_languages.Length == 0)
		{
			return true;
		}
		string[] _langs = _languages.Split(',');
		for(int i=0;i<_langs.Length;i++)
		{
			if(m_CurrentCode.Length == _langs[i].Length)
			{
				if(m_CurrentCode.IndexOf(_langs[i],System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first entry whose enum name contains _string, ignoring case, or null if none
	/// does.
	/// </summary>
	public CLanguages GetLanguageDataFromSystemLanguage(string _string)
	{
		int _count = m_Languages.Count;
		for(int i=0;i<_count;i++)
		{
			if(m_Languages[i].m_Language.ToString().IndexOf(_string,System.StringComparison.OrdinalIgnoreCase) != -1)
			{
				return m_Languages[i];
			}
		}
		Util.Log(this,"Could not find the language requested.");
		return null;
	}
}
