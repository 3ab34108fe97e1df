/*
 * Draws three right-aligned IMGUI labels near the top-right corner showing per-frame quad
 * counters, the last one against UIQuadManager's reserve count. Call Initialise once to set the
 * white, right-aligned style, then call Render from an OnGUI pass, since it uses GUI.Label and
 * Event.current.
 */
using UnityEngine;

public class CDebug {
    /// <summary>
    /// Positions are computed once, at construction, from the screen width. Each 200-pixel label
    /// spans from the width minus 234 to the width minus 34, so later resolution changes do not
    /// move the labels.
    /// </summary>
    private Rect m_QuadRebuilds = new Rect(Screen.width - 234, 35, 200, 16);
    private Rect m_QuadBatchRebuilds = new Rect(Screen.width - 234, 50, 200, 16);
    private Rect m_QuadsReservedAndUsedRect = new Rect(Screen.width - 234, 65, 200, 16);

    public int m_QuadRebuildsPerFrame = 0;
    public int m_QuadBatchesRebuiltPerFrame = 0;
    public int m_QuadsReservedAndUsed = 0;

    GUIStyle m_RightAligned= new GUIStyle();

    public void Initialise()
    {
        m_RightAligned.alignment = TextAnchor.MiddleRight;
        m_RightAligned.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    }

    public void Render()
    {
        GUI.Label(m_QuadRebuilds, "Quad Rebuilds Per Frame: " + m_QuadRebuildsPerFrame, m_RightAligned);
        GUI.Label(m_QuadBatchRebuilds, "Quad Batches Rebuilt Per Frame: " + m_QuadBatchesRebuiltPerFrame, m_RightAligned);
        GUI.Label(m_QuadsReservedAndUsedRect, "Quads Used And Reserved: " + m_QuadsReservedAndUsed +" / " + UIQuadManager.Instance.m_ReserveQuads, m_RightAligned);

        // Counters build up between draws and reset after the repaint pass, so each value covers
        // only the period since the last drawn Render.
        if (Event.current.type == EventType.Repaint)
        {
            m_QuadRebuildsPerFrame = 0;
            m_QuadBatchesRebuiltPerFrame = 0;
            m_QuadsReservedAndUsed = 0;
        }
    }

    public void Destroy()
    {
    }
}
