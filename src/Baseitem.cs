/*
 * Holds the position, size, colour, scale, angle and UV state of one drawable item, with
 * per-property dirty flags that the setters raise so a renderer can tell what changed. Items form
 * a tree through Parent and Children. Each item also keeps a list of timed transforms, each a
 * Graph.CLinear tagged with an enums._TRANSFORM kind. ProcessAnims steps those transforms each
 * frame, writes their output into offsets, colour, scale and UV, drops finished ones, and then
 * adds the parent's complete position. Because a child reads its parent's m_TransformOffset,
 * parents need ProcessAnims before their children in a frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class Baseitem
{
    private Rect m_Rect;

    public Rect ItemRect
    {
        get { return m_Rect; }
        set { m_Rect = value; }
    }
    
    /// <summary>
    /// The per-property flags start true so the first pass treats every property as changed. The
    /// setters below raise them again, and nothing in this class clears them.
    /// </summary>
    public bool m_DirtyPosition = true;
	public bool m_DirtyRotation = true;
	public bool m_DirtyScale	= true;
	public bool m_DirtySize = true;
	public bool m_DirtyColour = true;
	public bool m_Dirty = false;
    private bool m_IgnoreDirtyFlag = false;

    private Baseitem m_Parent = null;
    /// <summary>
    /// Read and written through Rotation and overwritten each frame by a Rotation anim. It is
    /// separate from Angle, whose setter is the one that raises DirtyRotation.
    /// </summary>
    public float m_RotationOffset = 0.0f;
    private List<TransformItem> m_Transforms = new List<TransformItem>();

    public bool DirtyPosition
	{
		get { return m_DirtyPosition; }
		set { m_DirtyPosition = value; }
	}

    public bool DirtyRotation
	{
		get { return m_DirtyRotation; }
		set { m_DirtyRotation = value; }
	}
	
	public bool DirtyScale
	{
		get { return m_DirtyScale; }
		set { m_DirtyScale = value; }
	}
	
	public bool DirtySize
	{
		get { return m_DirtySize; }
		set { m_DirtySize = value; }
	}
	
	public bool DirtyColour
	{
		get { return m_DirtyColour; }
		set { m_DirtyColour = value; }
	}

	public bool Dirty
	{
		get { return m_Dirty; }
		set { m_Dirty = value;  }
	}
	
	public Vector2 m_Position = new Vector2();
	public Vector2 Position
	{
		get { return m_Position; }
		// Raises DirtyPosition but not Dirty, whereas OffsetPosition below raises both.
		set { m_Position = value; m_DirtyPosition = true; }
	}
	
	private Vector2 m_OffsetPosition = new Vector2();
	public Vector2 OffsetPosition
	{
		get { return m_OffsetPosition; }
		set { m_OffsetPosition = value; m_DirtyPosition = true; Dirty = true; }
	}

	private Vector2 m_Size = new Vector2();
	public Vector2 Size
	{
		get { return m_Size; }
		set { m_Size = value; m_DirtySize = true; }
	}
	
	public Color m_Colour = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	public Color Colour
	{
		get { return m_Colour; }
		set { m_Colour = value; m_DirtyColour = true; }
	}
	
	public float Alpha
	{
		get { return m_Colour.a; }
		// Writes the alpha channel in place, which compiles because m_Colour is a field rather
		// than a property.
		set { m_Colour.a = value; m_DirtyColour = true; }
	}

	public float m_Scale = 1.0f;
	public float Scale
	{
		get { return m_Scale; }
		set { m_DirtyScale = true; m_Scale = value; }
	}
	
	public float m_Angle = 1.0f;
	public float Angle
	{
		get { return m_Angle; }
		set { m_DirtyRotation = true; m_Angle = value; }
	}

	public bool m_Visible = true;
	public bool Visible
	{
		get { return m_Visible; }
		set  { m_Visible = value; }
	}
	
	public bool IgnoreDirtyFlag
	{
		get { return m_IgnoreDirtyFlag; }
		set { m_IgnoreDirtyFlag = value; }
	}

	private Vector2 m_OriginOffset = new Vector2();
	public Vector2 OriginOffset
	{
		get { return m_OriginOffset; }
		set { m_OriginOffset = value; Dirty = true; }
	}
	
	/// <summary>
	/// Rebuilt on every ProcessAnims call from the Position anim output plus the parent's complete
	/// position.
	/// </summary>
	public Vector2 m_TransformOffset = new Vector2();
	public Vector2 m_ScaleOffset = new Vector2();
	
	/// <summary>
	/// The default UV rect covers the whole texture: origin (0,0), width and height 1.
	/// </summary>
	private Rect m_UV = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

	public Rect UV
	{
		get { return m_UV; }
		set { m_UV = value; }
	}

	/// <summary>
	/// Pairs a curve with the property kind it drives. ProcessAnims switches on TransformType to
	/// decide where the curve's output goes.
	/// </summary>
	public class TransformItem
    {
        public Graph.CLinear m_Transform = new Graph.CLinear();
		private enums._TRANSFORM m_Type;

		public enums._TRANSFORM TransformType
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
    }

    private List<Baseitem> m_Children = new List<Baseitem>();

    public Baseitem Parent
    {
        get { return m_Parent; }
        set { m_Parent = value; }
    }

    public List<Baseitem> Children
    {
        get { return m_Children; }
    }

    public float Rotation
    {
        get { return m_RotationOffset; }
        set { m_RotationOffset = value; }
    }

    public int AnimCount
    {
        get { return m_Transforms.Count; }
    }

    public void DeleteAnims()
    {
        m_Transforms.Clear();
    }

    /// <summary>
    /// Wraps the curve and type in a TransformItem, appends it, then has the curve precompute its
    /// percentages. A second item of the same type is kept too, and both run each frame in list
    /// order, so the later one's output wins for that property.
    /// </summary>
    public void Add(enums._TRANSFORM _type, Graph.CLinear _graph)
    {
        TransformItem take = new TransformItem();

        take.TransformType = _type;

        take.m_Transform = _graph;

        m_Transforms.Add(take);
        take.m_Transform.CalculatePercentages();
    }

    /// <summary>
    /// Returns the first item of the given type in insertion order, or null if there is none.
    /// </summary>
    public TransformItem GetAnimType(enums._TRANSFORM _type)
    {
        foreach (TransformItem item in m_Transforms)
        {
            if (item.TransformType == _type)
                return item;
        }

        return null;
    }

    /// <summary>
    /// Does no duplicate check and does not remove the child from a previous parent's Children, so
    /// calling it twice lists the child twice.
    /// </summary>
    public void AddChild(Baseitem _child)
    {
        m_Children.Add(_child);
        _child.Parent = this;
    }

    /// <summary>
    /// Goes through AddChild, which already sets Parent, so the same duplicate rule applies.
    /// </summary>
    public void SetParent(Baseitem _parent)
    {
        _parent.AddChild(this);
        Parent = _parent;
    }

    /// <summary>
    /// Base position plus this frame's animation and inherited offsets. For example, m_Position
    /// (5,5) with m_TransformOffset (110,55) gives (115,60).
    /// </summary>
    public Vector2 CompletePosition()
    {
        return m_Position + m_TransformOffset;
    }

    /// <summary>
    /// Centre of ItemRect: a rect at (10,20) sized 100x40 gives (60,40).
    /// </summary>
    public Vector2 CompleteRectPosition()
    {
        return new Vector2(ItemRect.x + ItemRect.width * 0.5f, ItemRect.y + ItemRect.height * 0.5f);
    }

    public void ProcessAnims()
    {
        Vector4 verts;
        verts = new Vector4();

        // Reset on every call, so with no Position anim only the parent's contribution remains.
        m_TransformOffset.x = 0.0f;
        m_TransformOffset.y = 0.0f;

        foreach (TransformItem item in m_Transforms)
        {
            switch (item.TransformType)
            {
                case enums._TRANSFORM.Position:

                    // FrameTick is multiplied by 1000 before the curve advances, and the same
                    // scale is used in every case.
                    item.m_Transform.Update(Game.Instance.FrameTick * 1000.0f, ref verts);
                    m_TransformOffset.x = verts.x;
                    m_TransformOffset.y = verts.y;

                    break;

                case enums._TRANSFORM.Rotation:

                    item.m_Transform.Update(Game.Instance.FrameTick * 1000.0f, ref verts);
                    m_RotationOffset = verts.x;

                    break;

                case enums._TRANSFORM.Scale:

                    item.m_Transform.Update(Game.Instance.FrameTick * 1000.0f, ref verts);
                    // Goes through the Scale property, so this raises DirtyScale. The Rotation,
                    // Fade and Colour cases write fields directly and raise no per-property flag,
                    // only Dirty below.
                    Scale = verts.x;

                    break;

                case enums._TRANSFORM.Fade:

                    item.m_Transform.Update(Game.Instance.FrameTick * 1000.0f, ref verts);

                    m_Colour.a = verts.x;

                    break;

                case enums._TRANSFORM.Colour:

                    item.m_Transform.Update(Game.Instance.FrameTick * 1000.0f, ref verts);

                    m_Colour.r = verts.x;
                    m_Colour.g = verts.y;
                    m_Colour.b = verts.z;

                    break;

                // UVAnimation items stay in the list but are never advanced here.
                case enums._TRANSFORM.UVAnimation:

                break;

                case enums._TRANSFORM.UVScroll:

                    item.m_Transform.Update(Game.Instance.FrameTick * 1000.0f, ref verts);
                    m_UV.xMin = verts.x;
                    m_UV.yMin = verts.y;
                    m_UV.width = verts.z;
                    m_UV.height = verts.w;

                break;
            }

            // Raised once per transform item, including UVAnimation, so any anim in the list marks
            // the item dirty.
            Dirty = true;
        }

        Graph.CLinear linear = null;

        if (m_Transforms.Count > 0)
        {
            // Look for dead anims and delete

            for (int i = m_Transforms.Count - 1; i > -1; i--)
            {
                linear = m_Transforms[i].m_Transform;

                // Walking backwards keeps indices valid while RemoveAt shifts later items. A curve
                // with Delete set has already run once this frame before it is dropped.
                if (linear.Delete)
                {
                    m_Transforms.RemoveAt(i);
                }
            }
        }

        // The parent's CompletePosition already includes its own parent chain. For example, a
        // Position anim giving (10,5) under a parent at (100,50) with no offset of its own yields
        // (110,55).
        if (m_Parent != null)
            m_TransformOffset += m_Parent.CompletePosition();
    }

    public virtual void Process()
    {
        
    }

    public virtual void Render(bool _processanim)
    {
        
    }
}
