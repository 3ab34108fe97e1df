/*
 * Serializable data for per-pack level time limits, looked up by pack ID with a fallback default.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CLevelTime
{
    public int m_PackID;
    public float m_Time = 60.0f;
}

[System.Serializable]
public class CFriendLevelCheck
{
    public int m_FriendCount;
    public int m_LevelAllowed;
}

[System.Serializable]
public class CLevelTimerOverride
{
    public float m_DefaultLevelTime = 60.0f;
    public bool m_UseIgnoreTimes = false;
    public List<CLevelTime> m_LevelTimes = new List<CLevelTime>();
    public List<CLevelTime> m_IGNORE_TimesFromFile = new List<CLevelTime>();

    /// <summary>
    /// Searches only one list, chosen by m_UseIgnoreTimes, and returns the first entry whose pack
    /// ID matches; with no match or an empty list, the default is returned. For example, entries
    /// {300, 45} and {300, 90} give 45 for pack 300 and 60 for pack 301.
    /// </summary>
    public float GetPackTime(int _packid)
    {
        if (!m_UseIgnoreTimes)
        {
            for (int i = 0; i < m_LevelTimes.Count; i++)
            {
                if (m_LevelTimes[i].m_PackID == _packid)
                {
                    return m_LevelTimes[i].m_Time;
                }
            }
        }
        else
        {
            for (int i = 0; i < m_IGNORE_TimesFromFile.Count; i++)
            {
                if (m_IGNORE_TimesFromFile[i].m_PackID == _packid)
                {
                    return m_IGNORE_TimesFromFile[i].m_Time;
                }
            }
        }

        return m_DefaultLevelTime;
    }
}
