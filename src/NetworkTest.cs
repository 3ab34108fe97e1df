/*
 * Checks internet access by requesting a web page every m_WaitingTime seconds, and stores whether
 * the request finished without an error.
 */
using System.Collections;
using System.IO.IsolatedStorage;

using UnityEngine;

using fenrolio;

public class NetworkTest : MonoBehaviour
{
    private static NetworkTest                  m_Instance = null;

    /// <summary>
    /// Counts down to the next check; it starts at 0, so the first FixedUpdate starts a check at
    /// once.
    /// </summary>
    private float                               m_InternalTimer;
    public bool                                 m_DoWeHaveInternetAccess;
    public float                                m_WaitingTime = 5.0f;

    public bool DoWeHaveInternetAccess
    {
        get { return m_DoWeHaveInternetAccess; }
    }

    public static NetworkTest Instance
    {
        get { return m_Instance; }
    }

    IEnumerator checkInternetConnection()
    {
        // A request that completes without an error counts as online; the flag keeps its last
        // value while a request is pending.
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            m_DoWeHaveInternetAccess = false;
        }
        else
        {
            m_DoWeHaveInternetAccess = true;
        }
        www.Dispose();
    }

    public void Start()
    {
        m_Instance                              = this;
    }

    public void FixedUpdate()
    {
        m_InternalTimer                         -= Time.deltaTime;

        if (m_InternalTimer <= 0.0f)
        {
            m_InternalTimer                     = m_WaitingTime;
            // A new check starts on schedule even if the previous request has not finished yet.
            StartCoroutine(checkInternetConnection());
        }
    }

}
