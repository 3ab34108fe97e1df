/*
 * Keeps log messages in memory and draws a scrolling window of them through Unity's immediate-mode
 * GUI. Message appends text and, unless scrolling is locked, moves the offset on once the list
 * outgrows the visible rows. Render reads keys to lock, scroll or toggle logging, then labels one
 * row per pre-built rectangle, starting at that offset. Rows are built only if logging was allowed
 * when the constructor ran.
 */
using System.Collections.Generic;
using UnityEngine;

public class Logging
{
    public static Logging m_pInstance = null;

    public class LogLine
    {
        public Rect m_Rect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);

        public LogLine()
        {

        }
    }

    private int m_TextOffset = 0;
    private bool m_Locked = false;
    private float m_ClickTimer = 0.0f;

    private List<LogLine> m_pLogs = new List<LogLine>();
    private GUIStyle m_pStyle = new GUIStyle();
    /// <summary>
    /// Number of 20-pixel rows that fit the screen height, kept as a float; a height of 1090 gives
    /// 54.5.
    /// </summary>
    private float m_ScreenDiv = (Screen.height / 20.0f);

    private List<string> m_LogText = new List<string>();

    public Logging()
    {
        m_pInstance = this;
        if (Game.Instance.AllowOnScreenLogging)
        {
            // The int is compared with the float, so 54.5 builds 55 rows, the last one partly off
            // screen.
            for (int i = 0; i < m_ScreenDiv; ++i)
            {
                LogLine pLine = new LogLine();
                pLine.m_Rect.Set(0.0f, (float)(i * 20), 800, 20);
                m_pLogs.Add(pLine);
            }
            m_pStyle.normal.textColor = Color.black;
        }
    }

    public void Message(string message)
    {
        m_LogText.Add(message);

        // Each message beyond the row count shifts the view by one line so the newest stays
        // visible.
        if (m_LogText.Count > m_ScreenDiv)
        {
            if (m_Locked == false)
            {
                ++m_TextOffset;
            }
        }
    }

    public void WriteLog(string _title, string _text)
    {
        Message(_title + ": " + _text);
    }

    public void Render()
    {
        // Shared debounce for Home and F1, because GetKey stays true while a key is held; 0.32 s
        // must pass between toggles.
        if (m_ClickTimer > 0.0f)
        {
            m_ClickTimer -= Game.Instance.FrameTick;
        }

        if (m_ClickTimer <= 0.0f)
        {
            if (Input.GetKey(KeyCode.Home))
            {
                m_Locked = !m_Locked;
                m_ClickTimer = 0.32f;
            }
        }

        // Holding PageUp or PageDown scrolls one line per Render call.
        if (Input.GetKey(KeyCode.PageUp))
        {
            --m_TextOffset;
            if (m_TextOffset <= 0)
            {
                m_TextOffset = 0;
            }
        }

        if (Input.GetKey(KeyCode.PageDown))
        {
            ++m_TextOffset;
            if (m_TextOffset > m_LogText.Count)
            {
                m_TextOffset = m_LogText.Count;
            }
        }

        if (Input.GetKey(KeyCode.F1))
        {
            if (m_ClickTimer <= 0.0f)
            {
                Game.Instance.AllowOnScreenLogging = !Game.Instance.AllowOnScreenLogging;
                m_ClickTimer = 0.32f;
            }
        }

        if (Input.GetKey(KeyCode.End))
        {
            m_TextOffset = Mathf.Max(m_LogText.Count - 1, 0);
        }

        if (Game.Instance != null)
        {
            if (Game.Instance.AllowOnScreenLogging)
            {
                int iIndex = 0;

                foreach (LogLine pLine in m_pLogs)
                {
                    // Rows past the end of the text are left blank.
                    if (iIndex + m_TextOffset < m_LogText.Count)
                    {
                        GUI.Label(pLine.m_Rect, m_LogText[iIndex + m_TextOffset], m_pStyle);
                    }
                    ++iIndex;
                }
            }
        }
    }
}
