using UnityEngine;

namespace Widget
{
    /// <summary>
    /// A bar that fills from 0 to its maximum value, drawn as one atlas quad held at its left edge
    /// and cut to the filled share. Add fills it and, while Enabled, FixedUpdate fills it by the
    /// seconds passed. It is expired when full.
    /// </summary>
    public class CTimer : CBaseClass
    {
        private UIQuadObject m_Bar = null;
        private Vector2 m_Size = Vector2.zero;
        private Rect m_UV = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        private float m_MaxValue = 100.0f;
        private float m_Value = 0.0f;
        private float m_Alpha = 1.0f;

        private bool m_Enabled = true;
        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isExpired
        {
            get { return (m_Value >= m_MaxValue); }
        }

        public CTimer()
        {
        }

        /// <summary>
        /// Builds the bar from the atlas image with its top left corner at _position, _size being
        /// its size when full.
        /// </summary>
        public void Load(string _image, float _zoverride, Vector3 _position, Vector2 _size, float _maxvalue)
        {
            m_Bar = Util.BuildQuad(_image, _zoverride, null, _position, enums._ORIGIN.TopLeft);
            m_UV = fenrolio.CAtlasManager.Instance.Image(_image).UV;
            m_Size = _size;
            m_MaxValue = _maxvalue;
            Reset(0.0f);
        }

        /// <summary>
        /// Sets the value, held within 0 and the maximum, so a negative value empties the bar.
        /// </summary>
        public void Reset(float _value)
        {
            m_Value = Mathf.Clamp(_value, 0.0f, m_MaxValue);
            UpdateBar();
        }

        public void Add(float _value)
        {
            Reset(m_Value + _value);
        }

        public void Alpha(float _alpha)
        {
            m_Alpha = _alpha;
            if (m_Bar != null)
            {
                m_Bar.Alpha = _alpha;
            }
        }

        public void Show()
        {
            if (m_Bar != null)
            {
                m_Bar.Show();
                m_Bar.Alpha = m_Alpha;
            }
        }

        public void Hide()
        {
            if (m_Bar != null)
            {
                m_Bar.Hide();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (m_Enabled == true && isExpired == false)
            {
                Reset(m_Value + Time.deltaTime);
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            if (m_Bar != null)
            {
                fenrolio.UIQuadBatcher.Instance.Destroy(m_Bar.QuadBatch, true);
                m_Bar = null;
            }
        }

        private void UpdateBar()
        {
            if (m_Bar == null)
            {
                return;
            }

            float fill = (m_MaxValue > 0.0f) ? m_Value / m_MaxValue : 1.0f;
            m_Bar.SetSize(new Vector2(m_Size.x * fill, m_Size.y));
            m_Bar.SetUV(m_UV.xMin, m_UV.yMin, m_UV.xMin + (m_UV.width * fill), m_UV.yMax);
            m_Bar.Dirty = true;
        }
    }
}
