using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps an in-memory list of labelled entries mirrored to Unity PlayerPrefs. Every type is held
/// and written as a string, and nothing reaches PlayerPrefs until Save runs.
/// </summary>
public class CPlayerPrefs
{
    public class CUserData
    {
        private string m_ValueLabel = string.Empty;
        private _Type m_ValueType;
        private string m_Value = string.Empty;
        private _Overwrite m_Overwrite;

        public CUserData()
        {
        }

        public string ValueLabel
        {
            get { return m_ValueLabel; }
            set { m_ValueLabel = value; }
        }

        public _Type ValueType
        {
            get { return m_ValueType; }
            set { m_ValueType = value; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public _Overwrite Overwrite
        {
            get { return m_Overwrite; }
            set { m_Overwrite = value; }
        }
    }

    public enum _Type
    {
        eInt = 0,
        eFloat = 1,
        eBool = 2,
        eString = 3
    }

    /// <summary>
    /// Higher replaces only when the new number is strictly greater, LessThan only when strictly
    /// lower, and Always replaces unconditionally.
    /// </summary>
    public enum _Overwrite
    {
        Always = 0,
        Higher = 1,
        LessThan = 2
    }


    /// <summary>
    /// Entries are kept in the order they were added. AddValue does not reject duplicate labels,
    /// and lookups return the first match.
    /// </summary>
    private List<CUserData> m_Data = new List<CUserData>();

    public CPlayerPrefs()
    {

    }

    /// <summary>
    /// adds a new key-value entry to the registry
    /// </summary>
    public void AddValue(string _label, _Type _type, string _value, _Overwrite _overwrite)
    {
        // creates a new userdata instance
        CUserData pData = new CUserData();
        // stores the label
        pData.ValueLabel = _label;
        // sets the type of the value
        pData.ValueType = _type;
        // stores the value
        pData.Value = _value;
        // sets the overwrite behaviour
        pData.Overwrite = _overwrite;
        // adds it to the contents
        m_Data.Add(pData);

        // does the playerprefs contain the key?
        if (PlayerPrefs.HasKey(_label))
        {
            // get the new key
            pData.Value = PlayerPrefs.GetString(_label);
        }
    }

    /// <summary>
    /// Gets a users key value
    /// </summary>
    public string GetKeyValue(string _label)
    {
        // Reads PlayerPrefs directly rather than the list, so changes made with SetValue are not
        // seen here until Save.
        return PlayerPrefs.GetString(_label);
    }

    public void Initialise()
    {

    }

    /// <summary>
    /// does a key exist?
    /// </summary>
    public bool KeyExists(string _label)
    {
        if (PlayerPrefs.HasKey(_label))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Updates a key value
    /// </summary>
    public void SetKeyValue(string _label, string _value)
    {
        // Bypasses the list. A later Save overwrites this with the list's value if an entry has
        // the same label.
        PlayerPrefs.SetString(_label, _value);
    }

    /// <summary>
    /// deletes a key from the player prefs
    /// </summary>
    public void Delete(string _label)
    {
        if (PlayerPrefs.HasKey(_label))
        {
            PlayerPrefs.DeleteKey(_label);
        }
    }

    /// <summary>
    /// Matches the entry whose label equals _label, ignoring case, as SetValue does. Returns the
    /// first match in list order, or null if none matches.
    /// </summary>
    public CUserData GetValue(string _label)
    {
        for (int i = 0; i < m_Data.Count; ++i)
        {
            if (m_Data[i].ValueLabel.IndexOf(_label, StringComparison.OrdinalIgnoreCase) != -1 && m_Data[i].ValueLabel.Length == _label.Length)
            {
                return m_Data[i];
            }
        }

        return null;
    }

    /// <summary>
    /// sets a user value
    /// </summary>
    public bool SetValue(string _label, _Type _type, string _value)
    {
        for (int i = 0; i < m_Data.Count; ++i)
        {
            // Containment plus equal length means an exact match that ignores case.
            if (m_Data[i].ValueLabel.IndexOf(_label, StringComparison.OrdinalIgnoreCase) != -1 && m_Data[i].ValueLabel.Length == _label.Length)
            {
                // sets a value and checks whether it needs overwriting or not
                switch (_type)
                {
                    // int type
                    case (_Type.eInt):
                        if (m_Data[i].Overwrite == _Overwrite.Always)
                        {
                            m_Data[i].Value = _value;
                            return true;
                        }
                        else if (m_Data[i].Overwrite == _Overwrite.Higher)
                        {
                            // int.Parse throws on non-numeric text in either the new or the stored
                            // value, and the stored value may have come from PlayerPrefs in
                            // AddValue.
                            int value1 = int.Parse(_value);
                            int value2 = int.Parse(m_Data[i].Value);

                            // Strict comparison: with 120 stored, a new 120 is not written and the
                            // call returns false, while 121 is written and returns true.
                            if (value1 > value2)
                            {
                                m_Data[i].Value = _value;
                                return true;
                            }
                        }
                        else if (m_Data[i].Overwrite == _Overwrite.LessThan)
                        {
                            int value1 = int.Parse(_value);
                            int value2 = int.Parse(m_Data[i].Value);

                            if (value1 < value2)
                            {
                                m_Data[i].Value = _value;
                                return true;
                            }
                        }
                        // When a comparison rejects the value, the loop carries on to any later
                        // entry with the same label.
                        break;

                    // float
                    case (_Type.eFloat):
                        if (m_Data[i].Overwrite == _Overwrite.Always)
                        {
                            m_Data[i].Value = _value;
                            return true;
                        }
                        else if (m_Data[i].Overwrite == _Overwrite.Higher)
                        {
                            // float.Parse uses the current culture, so the decimal separator must
                            // match the device locale.
                            float value1 = float.Parse(_value);
                            float value2 = float.Parse(m_Data[i].Value);

                            if (value1 > value2)
                            {
                                m_Data[i].Value = _value;
                                return true;
                            }
                        }
                        else if (m_Data[i].Overwrite == _Overwrite.LessThan)
                        {
                            float value1 = float.Parse(_value);
                            float value2 = float.Parse(m_Data[i].Value);

                            if (value1 < value2)
                            {
                                m_Data[i].Value = _value;
                                return true;
                            }
                        }
                        break;

                    // bool
                    case (_Type.eBool):
                        // Bool and string always replace the value but fall through to return
                        // false, so the result does not report these writes.
                        m_Data[i].Value = _value;
                        break;

                    // string
                    case _Type.eString:
                        m_Data[i].Value = _value;
                        break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Saves the values out to the player prefs
    /// </summary>
    public void Save()
    {
        // iterate through the contents and push the values into the player prefs
        for (int i = 0; i < m_Data.Count; ++i)
        {
            // swap the information over
            switch (m_Data[i].ValueType)
            {
                // int
                case (_Type.eInt):
                    // All types are written with SetString, so reading them back needs GetString,
                    // not GetInt or GetFloat.
                    PlayerPrefs.SetString(m_Data[i].ValueLabel, m_Data[i].Value);
                    break;

                // float
                case (_Type.eFloat):
                    PlayerPrefs.SetString(m_Data[i].ValueLabel, m_Data[i].Value);
                    break;

                // bool
                case (_Type.eBool):
                    PlayerPrefs.SetString(m_Data[i].ValueLabel, m_Data[i].Value);
                    break;

                // string
                case (_Type.eString):
                default:
                    PlayerPrefs.SetString(m_Data[i].ValueLabel, m_Data[i].Value);
                    break;
            }
        }

        // finalise the save
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Flushes PlayerPrefs without copying the list, so only direct SetKeyValue and Delete changes
    /// are persisted.
    /// </summary>
    public void SaveOverride()
    {
        // finalise the save
        PlayerPrefs.Save();
    }

    public void Load()
    {
    }

    public void Destroy()
    {
        this.Save();
    }

    /// <summary>
    /// Removes every stored key but keeps the in-memory list, so a later Save writes its entries
    /// back.
    /// </summary>
    public void Delete()
    {
        this.Save();
        PlayerPrefs.DeleteAll();
    }
}
