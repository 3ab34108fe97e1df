/*
 * Chooses one device scale override from an inspector list and passes a scale to
 * Game.Instance.CheckOrientation every frame. The scale is the chosen entry's
 * m_DeviceOverrideScale once an entry is chosen, and 1.0 before that. In this class an entry is
 * chosen only through m_ForceID, and once made the choice is never changed.
 */
using UnityEngine;
using UnityEngine.iOS;
using System.Collections.Generic;

public class CScreenOffsetChanger : MonoBehaviour {
    private static CScreenOffsetChanger m_Instance = null;

    public static CScreenOffsetChanger Instance
    {
        get { return m_Instance; }
    }

    // Use this for initialization
    void Start()
    {
        m_Instance = this;
    }

    public DeviceGeneration m_ForceGeneration = DeviceGeneration.Unknown;
    public int m_ForceID = -1;

    [ System.Serializable ]
	public class CDevice
    {
        public string m_Description = string.Empty;
        public DeviceGeneration m_Generation;
        public float m_DeviceOverrideScale = 0.0f;
        public Vector2 m_ScreenSizeCheck = Vector2.zero;
        public bool m_CheckResolution = false;
        public bool m_Enabled = true;
    }

    public List<CDevice> m_DeviceOffsets = new List<CDevice>();

    private bool m_Modified = false;
    public CDevice SelectedDevice
    {
        get { return m_FoundDevice; }
    }

    private CDevice m_FoundDevice = null;

    private bool m_Logged = false;

    void FixedUpdate()
    {
        // Logs the screen size once, on the first physics step.
        if(!m_Logged)
        {
            Util.Log(this, "SCREENSIZE: " + Screen.width + " x " + Screen.height);
            m_Logged = true;
        }
    }

    // Update is called once per frame
    void Update () {
        // Before a device is chosen the scale is 1.0, so on the frame that selects one, the
        // override takes effect from the next Update. For example, m_ForceID 2 with an enabled
        // entry of scale 0.9 passes 1.0 once, then 0.9 on every later frame.
        if (m_Modified)
        {
            Game.Instance.CheckOrientation(m_FoundDevice.m_DeviceOverrideScale);
        }
        else
        {
            Game.Instance.CheckOrientation(1.0f);
        }

        if (m_Modified)
            return;

        // Nothing is chosen if m_ForceID is negative, past the end of the list, or points to a
        // disabled entry; the search then repeats every frame and the scale stays at 1.0.
        for (int i = 0; i < m_DeviceOffsets.Count; i++)
        {
            if (m_DeviceOffsets[i].m_Enabled)
            {
                if (m_ForceID >= 0)
                {
                    if (m_ForceID == i)
                    {
                        UpdatePosition(m_DeviceOffsets[i]);
                    }
                }
            }
        }
	}

    void UpdatePosition(CDevice _device)
    {
        Util.Log(this, "We have found a new offset position, so let's change");
        Util.Log(this, "Look Up Rescale Override: " + _device.m_DeviceOverrideScale);
        m_FoundDevice = _device;
        m_Modified = true;
    }
}
