using UnityEngine;
using fenrolio;
using enums;

/// <summary>
/// One textured quad; CQuadBatch.Rebuild reads the m_ fields. Every change goes through Refresh,
/// which works out the corners and UVs again and marks the batch dirty, so UIQuadBatcher rebuilds
/// it on its next FixedUpdate.
/// </summary>
public class UIQuadObject
{
    public Vector3 m_Position;
    public Vector2 m_Size;
    public float m_ZOverride;
    public _ORIGIN m_Anchor;
    public _ORIGIN m_Origin;
    public float m_RotationAngle;
    public float m_RotationOffset;
    public Color m_Colour;
    /// <summary>
    /// The scale drawn: 0 while hidden, so Rebuild skips the quad; m_Scale keeps the one asked for.
    /// </summary>
    public float m_GlobalScale;
    public bool m_AllowScreenPositionCalculation;
    public bool m_UseActualScreenSize;
    /// <summary>
    /// Corner offsets from the centre: 0 top right, 1 top left, 2 bottom left, 3 bottom right,
    /// since Rebuild reads them as 1,0,3,2.
    /// </summary>
    public Vector3[] m_SingleVerts = new Vector3[4];
    /// <summary>
    /// In mesh vertex order: top left, top right, bottom right, bottom left.
    /// </summary>
    public Vector2[] m_SingleUVs = new Vector2[4];
    /// <summary>
    /// Written by Rebuild in the batch object's local space, which the hit tests move to world.
    /// </summary>
    public Bounds m_RenderBounds;
    public Material m_Material;
    public bool m_Used;

    private float m_Scale;
    private bool m_Visible;
    private Vector2 m_OriginalSize;
    private Vector3 m_Offset;
    // xmin, ymin, xmax, ymax
    private Vector4 m_UV;
    private string m_Name;
    private CQuadBatch m_QuadBatch;

    /// <summary>
    /// Gives a pooled quad its first state again; UIQuadManager.Add calls this.
    /// </summary>
    public void Use(Material _material, float _zoverride)
    {
        m_Position = Vector3.zero;
        m_Size = Vector2.zero;
        m_OriginalSize = Vector2.zero;
        m_Offset = Vector3.zero;
        m_ZOverride = _zoverride;
        m_Anchor = _ORIGIN.TopLeft;
        m_Origin = _ORIGIN.Center;
        m_RotationAngle = 0.0f;
        m_RotationOffset = 0.0f;
        m_Colour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        m_Scale = 1.0f;
        m_GlobalScale = 1.0f;
        m_Visible = true;
        m_AllowScreenPositionCalculation = false;
        m_UseActualScreenSize = false;
        m_UV = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
        m_RenderBounds = new Bounds();
        m_Material = _material;
        m_Name = string.Empty;
        m_QuadBatch = null;
        m_Used = true;
        CalcArrays();
    }

    public void CalcArrays()
    {
        float w = m_Size.x * m_GlobalScale / 2.0f;
        float h = m_Size.y * m_GlobalScale / 2.0f;
        m_SingleVerts[0] = new Vector3(w, h, 0.0f);
        m_SingleVerts[1] = new Vector3(-w, h, 0.0f);
        m_SingleVerts[2] = new Vector3(-w, -h, 0.0f);
        m_SingleVerts[3] = new Vector3(w, -h, 0.0f);

        m_SingleUVs[0] = new Vector2(m_UV.x, m_UV.w);
        m_SingleUVs[1] = new Vector2(m_UV.z, m_UV.w);
        m_SingleUVs[2] = new Vector2(m_UV.z, m_UV.y);
        m_SingleUVs[3] = new Vector2(m_UV.x, m_UV.y);
    }

    private void Refresh()
    {
        CalcArrays();
        if (m_QuadBatch != null)
            m_QuadBatch.m_Dirty = true;
    }

    public Vector3 Position
    {
        get { return m_Position; }
        set { m_Position = value; Refresh(); }
    }

    public Vector2 Size
    {
        get { return m_Size; }
        set { m_Size = value; Refresh(); }
    }

    public Vector2 OriginalSize
    {
        get { return m_OriginalSize; }
        set { m_OriginalSize = value; }
    }

    public void SetSize(Vector2 _size)
    {
        Size = _size;
    }

    public Vector3 Offset
    {
        get { return m_Offset; }
        set { m_Offset = value; Refresh(); }
    }

    public float ZOverride
    {
        get { return m_ZOverride; }
        set { m_ZOverride = value; Refresh(); }
    }

    public _ORIGIN Origin
    {
        get { return m_Origin; }
        set { m_Origin = value; Refresh(); }
    }

    public _ORIGIN Anchor
    {
        get { return m_Anchor; }
        set { m_Anchor = value; Refresh(); }
    }

    public float RotationAngle
    {
        get { return m_RotationAngle; }
        set { m_RotationAngle = value; Refresh(); }
    }

    public float RotationOffset
    {
        get { return m_RotationOffset; }
        set { m_RotationOffset = value; Refresh(); }
    }

    public float GlobalScale
    {
        get { return m_Scale; }
        set
        {
            m_Scale = value;
            m_GlobalScale = m_Visible ? value : 0.0f;
            Refresh();
        }
    }

    public Color Colour
    {
        get { return m_Colour; }
        set { m_Colour = value; Refresh(); }
    }

    public float Alpha
    {
        get { return m_Colour.a; }
        set { m_Colour.a = value; Refresh(); }
    }

    public string Name
    {
        get { return m_Name; }
        set { m_Name = value; }
    }

    public Material MaterialPtr
    {
        get { return m_Material; }
        set { m_Material = value; Refresh(); }
    }

    /// <summary>
    /// Set by CQuadBatch.Add and Remove; both the batch left and the batch joined get rebuilt.
    /// </summary>
    public CQuadBatch QuadBatch
    {
        get { return m_QuadBatch; }
        set
        {
            if (m_QuadBatch != null)
                m_QuadBatch.m_Dirty = true;
            m_QuadBatch = value;
            Refresh();
        }
    }

    public bool AllowScreenPositionCalculation
    {
        get { return m_AllowScreenPositionCalculation; }
        set { m_AllowScreenPositionCalculation = value; Refresh(); }
    }

    public bool Dirty
    {
        get { return m_QuadBatch != null && m_QuadBatch.m_Dirty; }
        set { if (value) Refresh(); }
    }

    public bool DirtyPosition
    {
        get { return Dirty; }
        set { Dirty = value; }
    }

    public bool DirtyRotation
    {
        get { return Dirty; }
        set { Dirty = value; }
    }

    public bool Used
    {
        get { return m_Used; }
        set { m_Used = value; }
    }

    public bool isVisible
    {
        get { return m_Visible; }
    }

    public void Show()
    {
        m_Visible = true;
        m_GlobalScale = m_Scale;
        Refresh();
    }

    public void Hide()
    {
        m_Visible = false;
        m_GlobalScale = 0.0f;
        Refresh();
    }

    /// <summary>
    /// Texture coordinates with y up, as the atlas stores them; ymin is the bottom edge.
    /// </summary>
    public void SetUV(float _xmin, float _ymin, float _xmax, float _ymax)
    {
        m_UV = new Vector4(_xmin, _ymin, _xmax, _ymax);
        Refresh();
    }

    public void SetUV(Rect _uv)
    {
        SetUV(_uv.xMin, _uv.yMin, _uv.xMax, _uv.yMax);
    }

    /// <summary>
    /// Pulls each edge in by that fraction of the UV width or height, so a stretched image does not
    /// pick up its neighbours' pixels.
    /// </summary>
    public void ContractUV(float _amount)
    {
        float x = (m_UV.z - m_UV.x) * _amount;
        float y = (m_UV.w - m_UV.y) * _amount;
        SetUV(m_UV.x + x, m_UV.y + y, m_UV.z - x, m_UV.w - y);
    }

    public void FlipHorizontal()
    {
        SetUV(m_UV.z, m_UV.y, m_UV.x, m_UV.w);
    }

    public void AspectFit(_ORIGIN _anchor, bool _fitwidth, bool _fitheight)
    {
        AspectFitFudge(_anchor, _fitwidth, _fitheight, 1.0f);
    }

    /// <summary>
    /// Sets the anchor; with either flag the size takes the aspect of OriginalSize: from the width
    /// alone, the height alone, or with both the largest that fits inside the current size. The
    /// fudge scales the result.
    /// </summary>
    public void AspectFitFudge(_ORIGIN _anchor, bool _fitwidth, bool _fitheight, float _fudge)
    {
        m_Anchor = _anchor;
        if ((_fitwidth || _fitheight) && m_OriginalSize.x != 0.0f && m_OriginalSize.y != 0.0f)
        {
            float x = m_Size.x / m_OriginalSize.x;
            float y = m_Size.y / m_OriginalSize.y;
            float scale = _fitwidth ? x : y;
            if (_fitwidth && _fitheight && y < x)
                scale = y;
            m_Size = m_OriginalSize * scale * _fudge;
        }
        Refresh();
    }

    /// <summary>
    /// The bounds are written by the batch's next Rebuild.
    /// </summary>
    public void RecalculateBounds()
    {
        Refresh();
    }

    /// <summary>
    /// A shown quad is hit inside its render bounds, moved by its batch object's world position;
    /// only x and y count and the edges miss.
    /// </summary>
    public bool IsClickWithinArea(Vector3 _point)
    {
        Vector3 centre = m_RenderBounds.center;
        if (m_QuadBatch != null && m_QuadBatch.ObjectPtr != null)
            centre += m_QuadBatch.ObjectPtr.transform.position;
        return IsClickWithinBounds(_point, new Bounds(centre, m_RenderBounds.size));
    }

    public bool IsClickWithinBounds(Vector3 _point, Bounds _bounds)
    {
        if (!m_Visible)
            return false;

        return Mathf.Abs(_point.x - _bounds.center.x) * 2.0f < Mathf.Abs(_bounds.size.x) &&
               Mathf.Abs(_point.y - _bounds.center.y) * 2.0f < Mathf.Abs(_bounds.size.y);
    }
}
