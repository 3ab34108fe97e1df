using UnityEngine;

/// <summary>
/// A scale bounce on one quad, ticked by its owner's Update. After the delay the quad's
/// GlobalScale starts at the start share of its rest scale and swings about the rest scale,
/// the swing shrinking by the bounciness each radian of phase, until it settles and the bounce
/// is finished. With the usual values (speed 10, start 0.6, bounciness 0.85) it overshoots to
/// about 1.24 and settles in a little over two seconds.
/// </summary>
public class CBounce
{
    public enum _ScaleType
    {
        _EqualAxis
    }

    private UIQuadObject m_Quad = null;
    private float m_Speed = 10.0f;
    private float m_StartScale = 0.6f;
    private float m_Bounciness = 0.85f;
    private float m_Delay = 0.0f;
    private float m_DelayTimer = 0.0f;
    private float m_Phase = 0.0f;
    private bool m_Started = false;

    /// <summary>
    /// The scale the quad rests at once the bounce has settled.
    /// </summary>
    public float m_GlobalScaleOverride = 1.0f;

    private bool m_Enabled = false;
    public bool Enabled
    {
        get { return m_Enabled; }
        set { m_Enabled = value; }
    }

    private bool m_Finished = false;
    public bool Finished
    {
        get { return m_Finished; }
        set { m_Finished = value; }
    }

    /// <summary>
    /// The quad is kept hidden during the delay and shown when the bounce starts.
    /// </summary>
    private bool m_UnhideOnStart = false;
    public bool UnhideOnStart
    {
        get { return m_UnhideOnStart; }
        set { m_UnhideOnStart = value; }
    }

    public CBounce()
    {
    }

    /// <summary>
    /// _speed is the phase in radians a second, _startscale the share of the rest scale the quad
    /// starts from, _bounciness the share of the swing kept after each radian, _delay the seconds
    /// before it starts. GlobalScale scales both axes alike, so _EqualAxis is the only type. The
    /// bounce starts disabled and ready to run.
    /// </summary>
    public void Initialise(ref UIQuadObject _quad, float _speed, float _startscale, float _bounciness, float _delay, _ScaleType _type)
    {
        m_Quad = _quad;
        m_Speed = _speed;
        m_StartScale = _startscale;
        m_Bounciness = _bounciness;
        m_Delay = _delay;
        Reset(_delay);
    }

    /// <summary>
    /// Runs the bounce again after the delay given to Initialise.
    /// </summary>
    public void Reset()
    {
        Reset(m_Delay);
    }

    public void Reset(float _delay)
    {
        m_DelayTimer = _delay;
        m_Phase = 0.0f;
        m_Started = false;
        m_Finished = false;
    }

    public void Update()
    {
        if (m_Enabled == false || m_Finished == true || m_Quad == null)
        {
            return;
        }

        if (m_DelayTimer > 0.0f)
        {
            m_DelayTimer -= Time.deltaTime;
            if (m_UnhideOnStart == true)
            {
                m_Quad.Hide();
            }
            return;
        }

        if (m_Started == false)
        {
            m_Started = true;
            if (m_UnhideOnStart == true)
            {
                m_Quad.Show();
            }
        }

        float swing = (1.0f - m_StartScale) * Mathf.Pow(m_Bounciness, m_Phase);
        if (Mathf.Abs(swing) < 0.01f)
        {
            m_Quad.GlobalScale = m_GlobalScaleOverride;
            m_Finished = true;
            return;
        }

        m_Quad.GlobalScale = m_GlobalScaleOverride * (1.0f - swing * Mathf.Cos(m_Phase));
        m_Phase += Time.deltaTime * m_Speed;
    }
}
