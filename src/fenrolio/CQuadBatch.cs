/*
 * Turns a list of UI quads into one Unity mesh on a child GameObject, so that all the quads in a
 * batch draw with a single material. AddComponents must run first: it creates the GameObject,
 * renderer, filter and empty mesh that the other methods use. Rebuild then works out each visible
 * quad's position from its anchor, origin, rotation and offset, writes four vertices and two
 * triangles per quad, and stores each quad's render bounds. The dirty flag gates Rebuild, and
 * RecalculateBounds only works once Rebuild has cached the mesh. Vector and sine/cosine fields are
 * scratch space shared by these methods.
 */
using UnityEngine;
using System.Collections.Generic;
using enums;

namespace fenrolio
{
    public class CQuadBatch
    {
        public CQuadBatch()
        {

        }

        private string m_Name = string.Empty;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Starts true, so a new batch builds on its first Rebuild; Rebuild clears it and
        /// RemoveFromBatch sets it, but Add and Remove here leave it alone, so callers must set it
        /// after they change the quad list.
        /// </summary>
        public bool m_Dirty = true;
        public bool Dirty
        {
            get { return m_Dirty; }
            set { m_Dirty = value; }
        }
        
        public List<UIQuadObject> m_Quads = new List<UIQuadObject>();
        /// <summary>
        /// Scratch lists refilled on every Rebuild and turned into arrays for the mesh; they are
        /// kept as fields so the same lists are reused each frame.
        /// </summary>
        private List<Vector3> m_Vertices = new List<Vector3>();
        private List<Vector2> m_UV = new List<Vector2>();
        private List<Color> m_Colours = new List<Color>();
        private List<int> m_Indices = new List<int>();
        private bool m_ExternalyBuilt = false;
        public bool ExternalyBuilt
        {
            get { return m_ExternalyBuilt; }
            set { m_ExternalyBuilt = value; }
        }

        private UnityEngine.Material m_Material;
        public UnityEngine.Material MaterialPtr
        {
            get { return m_Material; }
            // The setter also writes to the renderer, so it needs AddComponents to have run first,
            // or m_Renderer is still null.
            set
            {
                m_Material = value;
                m_Renderer.sharedMaterial = m_Material;
            }
        }

        private UnityEngine.GameObject m_Object;
        public UnityEngine.GameObject ObjectPtr
        {
            get { return m_Object; }
            set { m_Object = value; }
        }

        private MeshFilter m_Filter;
        private MeshRenderer m_Renderer;
        private Collider m_Collider;

        /// <summary>
        /// m_BlankVector is only read, and serves to reset the scratch vectors below; m_QuadPos,
        /// m_TempPos, m_ScrOffset and m_TempQuad are shared by Rebuild, RecalculateBounds and
        /// MoveAroundPointWithAngle.
        /// </summary>
        private Vector3 m_BlankVector = Vector3.zero;
        private Vector3 m_QuadPos = Vector3.zero;
        private Vector3 m_TempPos = Vector3.zero;
        private Vector3 m_ScrOffset = Vector3.zero;
        private UIQuadObject m_TempQuad;

        private float m_Sin, m_Cos;
       
        /// <summary>
        /// Captured in AddComponents only when Game.Instance exists; Rebuild reads the designed
        /// size, camera height and debug counter from it.
        /// </summary>
        private Game m_GameInstance;

        /// <summary>
        /// Cached from the filter on the first Rebuild that gets that far; RecalculateBounds does
        /// nothing while this is still null.
        /// </summary>
        private Mesh m_SharedMesh;

        public List<UIQuadObject> Quads
        {
            get { return m_Quads; }
            set { m_Quads = value; }
        }

        public int Count
        {
            get { return m_Quads.Count; }
        }

        /// <summary>
        /// Empties the quads and the scratch lists, but the mesh keeps its old geometry until a
        /// Rebuild runs, and Rebuild only runs when Dirty is true.
        /// </summary>
        public void Clear()
        {
            m_Quads.Clear();
            m_Vertices.Clear();
            m_Colours.Clear();
            m_UV.Clear();
            m_Indices.Clear();
        }

        /// <summary>
        /// Sets the quad's back reference to this batch before storing it; the same quad added
        /// twice is listed twice.
        /// </summary>
        public void Add(UIQuadObject _quad)
        {
            _quad.QuadBatch = this;
            m_Quads.Add(_quad);
        }
       
        public void Remove(UIQuadObject _quad)
        {
            _quad.QuadBatch = null;
            m_Quads.Remove(_quad);
        }

        
        /// <summary>
        /// Marks every quad as unused and empties the list, then destroys the mesh before its
        /// GameObject, since destroying the object does not free a mesh made with new Mesh.
        /// </summary>
        public void Destroy(bool _destroygameobjects)
        {
            for (int i = 0; i < m_Quads.Count; i++)
            {
                m_Quads[i].Used = false;
            }
            m_Quads.Clear();

            if (m_Object != null)
            {
                MonoBehaviour.Destroy(m_Filter.sharedMesh);
                MonoBehaviour.Destroy(m_Object);
            }
        }

        /// <summary>
        /// Builds the child object under the scene object named UIQuadBatcher, at the origin with
        /// unit scale and no rotation, adds a MeshRenderer and MeshFilter, turns off shadows and
        /// gives the filter a new empty mesh named after the batch.
        /// </summary>
        public void AddComponents(UnityEngine.Material _material)
        {
            m_Object = new GameObject();
            m_Object.name = "QuadBatch_" + m_Name;
            // GameObject.Find returns null when no object has this name, and reading its transform
            // then throws.
            m_Object.transform.parent = GameObject.Find("UIQuadBatcher").transform;


            m_Object.transform.position = Vector3.zero;
            m_Object.transform.localScale = Vector3.one;
            m_Object.transform.localRotation = Quaternion.identity;

            m_Renderer = m_Object.AddComponent<MeshRenderer>();
            m_Renderer.sharedMaterial = _material;

            m_Filter = m_Object.AddComponent<MeshFilter>();


            m_Object.GetComponent<Renderer>().castShadows = false;
            m_Object.GetComponent<Renderer>().receiveShadows = false;
            m_Object.isStatic = true;


            m_Filter.sharedMesh = new Mesh();
            m_Filter.sharedMesh.name = Name;

            if (Game.Instance != null)
            {
                m_GameInstance = Game.Instance;
            }
        }

        /// <summary>
        /// Returns at once when the batch is not dirty or has no mesh, and in both cases the dirty
        /// flag stays set so a later call tries again.
        /// </summary>
        public void Rebuild()
        {
            if (!m_Dirty) return;
            if (m_Filter.sharedMesh == null) return;

            m_Vertices.Clear();
            m_Colours.Clear();
            m_UV.Clear();
            m_Indices.Clear();

            // for index set & to clear the mesh
            int offsetvert = 0;
            // For angle check
            float angle = 0;
            m_QuadPos = m_BlankVector;
            m_TempPos = m_BlankVector;
            m_ScrOffset = m_BlankVector;

            int quadamount = m_Quads.Count;
            for (int i = 0; i < quadamount; i++)
            {
                // A skipped quad adds no vertices or indices and does not advance offsetvert, so
                // the next quad's indices still start at the right vertex; its render bounds keep
                // their previous value.
                m_TempQuad = m_Quads[i];
                // skip it if it can't be seen
                if (m_TempQuad.m_Colour.a <= 0.0f || m_TempQuad.m_GlobalScale <= 0.0f)
                    continue;

                // The offset moves the origin to the centre of the screen or design area; with a
                // design size of 1024 by 768 it is (512, 384).
                if (m_TempQuad.m_AllowScreenPositionCalculation)
                {
                    if (m_TempQuad.m_UseActualScreenSize)
                    {
                        m_ScrOffset.x = Screen.width / 2.0f;
                        m_ScrOffset.y = Screen.height / 2.0f;
                    }
                    else
                    {
                        m_ScrOffset.x = m_GameInstance.m_fDesignedWidth / 2.0f;
                        m_ScrOffset.y = m_GameInstance.m_fDesignedHeight / 2.0f;
                    }
                }
                else
                {
                    m_ScrOffset = m_BlankVector;
                }
            
                // Turns a top-left, y-down position into centred, y-up coordinates: with the 512,
                // 384 offset, position (0, 0) becomes (-512, 384) and (100, 50) becomes (-412,
                // 334).
                m_QuadPos.x = m_TempQuad.m_Position.x - m_ScrOffset.x;
                m_QuadPos.y = m_ScrOffset.y - m_TempQuad.m_Position.y;
                m_QuadPos.z = m_TempQuad.m_ZOverride;

                // Anchors not named here keep the position worked out above.
                switch (m_TempQuad.m_Anchor)
                {
                    case enums._ORIGIN.TopLeft:
                        {
                            // TempHeight is minus half the extra camera height beyond the design
                            // height; with camera height 900 and design height 768 it is -66, so y
                            // becomes 384 + 66 - position.y, which measures from the camera's top
                            // edge at 450.
                            float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                            m_QuadPos.y = m_ScrOffset.y - TempHeight - m_TempQuad.m_Position.y;
                        }
                        break;
                    case enums._ORIGIN.TopCenter:
                        {
                            float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                            m_QuadPos.x = m_TempQuad.m_Position.x;
                            m_QuadPos.y = m_ScrOffset.y - TempHeight - m_TempQuad.m_Position.y;
                        }
                        break;
                    case enums._ORIGIN.TopRight:
                        {
                            float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                            m_QuadPos.y = m_ScrOffset.y - TempHeight - m_TempQuad.m_Position.y;
                            m_QuadPos.x = m_ScrOffset.x + m_TempQuad.m_Position.x;
                        }
                        break;
                    case enums._ORIGIN.BottomLeft:
                        {
                            // Measured up from the bottom edge of the camera: with camera height
                            // 900, position.y 20 gives -430.
                            m_QuadPos.y = -(m_GameInstance.m_CameraHeight / 2.0f) + m_TempQuad.m_Position.y;
                        }
                        break;
                    case enums._ORIGIN.BottomRight:
                        {
                            float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                            m_QuadPos.y = -m_ScrOffset.y + TempHeight + m_TempQuad.m_Position.y;
                            m_QuadPos.x = m_ScrOffset.x + m_TempQuad.m_Position.x;
                        }
                        break;
                    case enums._ORIGIN.BottomCenter:
                        {
                            m_QuadPos.x = m_TempQuad.m_Position.x;
                            float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                            m_QuadPos.y = -m_ScrOffset.y + TempHeight + m_TempQuad.m_Position.y;
                        }
                        break;
                    case enums._ORIGIN.Center:
                        {
                            // The quad sits at the centre, and only its Offset, added below, moves
                            // it from there.
                            m_QuadPos.x = 0.0f;
                            m_QuadPos.y = 0.0f;
                        }
                        break;
                }

                // Without screen calculation the offset is zero and y is the raw position, so y is
                // not flipped; the anchor's x from the switch still applies.
                if (!m_TempQuad.m_AllowScreenPositionCalculation)
                {
                    m_QuadPos.y = m_TempQuad.m_Position.y;
                }

                // Moves a top-left-origin quad to its centre, so that rotation turns it about its
                // middle; a size of 100 by 50 adds 50 to x and takes 25 from y.
                if (m_TempQuad.m_Origin == enums._ORIGIN.TopLeft)
                {
                    m_QuadPos.x += m_TempQuad.m_Size.x / 2.0f;
                    m_QuadPos.y -= m_TempQuad.m_Size.y / 2.0f;
                }

                // This sets the origin back to the center of the quad from the top left
                // useful for rotation

                angle = m_TempQuad.m_RotationAngle + m_TempQuad.m_RotationOffset;
                // Subtracting from 360 rotates by minus the angle; sine and cosine are worked out
                // once per quad and passed to all four vertex calls.
                float radians = (360.0f - angle) * Mathf.Deg2Rad;
                m_Sin = Mathf.Sin(radians);
                m_Cos = Mathf.Cos(radians);
                
                // Offset is added after the origin shift, so the bounds below are centred on the
                // shifted position.
                m_QuadPos += m_TempQuad.Offset;

                // for the first vertix tl
                MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[1], angle, m_Sin, m_Cos);
                // Vertices are added in the order tl, tr, br, bl, taken from SingleVerts entries
                // 1, 0, 3 and 2.
                m_Vertices.Add(m_TempPos + m_QuadPos);

                // for the second vertix tr
                MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[0], angle, m_Sin, m_Cos);
                m_Vertices.Add(m_TempPos + m_QuadPos);

                // for the third vertix br
                MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[3], angle, m_Sin, m_Cos);
                m_Vertices.Add(m_TempPos + m_QuadPos);

                // for the fourth vertix bl
                MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[2], angle, m_Sin, m_Cos);
                m_Vertices.Add(m_TempPos + m_QuadPos);

                // Colours
                m_Colours.Add(m_TempQuad.m_Colour);
                m_Colours.Add(m_TempQuad.m_Colour);
                m_Colours.Add(m_TempQuad.m_Colour);
                m_Colours.Add(m_TempQuad.m_Colour);

                // Unity needs the uv array to be as long as the vertex array, so each quad's
                // SingleUVs must hold exactly four entries for the mesh assignment to work.
                for (int i2 = 0, k = m_TempQuad.m_SingleUVs.Length; i2 < k; i2++)
                {
                    m_UV.Add(m_TempQuad.m_SingleUVs[i2]);
                }

                // Set the indices for the triangles, and have them increment correctly for every new vert added!

                m_Indices.Add(0 + offsetvert);
                m_Indices.Add(1 + offsetvert);
                m_Indices.Add(3 + offsetvert);

                m_Indices.Add(1 + offsetvert);
                m_Indices.Add(2 + offsetvert);
                m_Indices.Add(3 + offsetvert);

                // Each quad makes triangles tl, tr, bl and tr, br, bl from its four vertices; the
                // second quad drawn gets 4, 5, 7 and 5, 6, 7.
                offsetvert += 4;

                // Bounds are only refreshed for a rotation offset of 0 or 90, with width and
                // height swapped for 90; other offsets keep earlier bounds, and RotationAngle is
                // not taken into account.
                if (m_TempQuad.m_RotationOffset == 0.0f)
                {
                    m_TempQuad.m_RenderBounds = new Bounds(m_QuadPos, new Vector3(m_TempQuad.m_Size.x, m_TempQuad.m_Size.y, 0.5f));
                }
                else if (m_TempQuad.m_RotationOffset == 90.0f)
                {
                    m_TempQuad.m_RenderBounds = new Bounds(m_QuadPos, new Vector3(m_TempQuad.m_Size.y, m_TempQuad.m_Size.x, 0.5f));
                }
            }

            if (m_SharedMesh == null)
            {
                m_SharedMesh = m_Filter.sharedMesh;
            }

            // Clearing first stops Unity from checking the old triangles against a shorter vertex
            // array, which would fail when quads have been removed.
            m_SharedMesh.Clear();

            // set the mesh data up
            m_SharedMesh.vertices = m_Vertices.ToArray();
            m_SharedMesh.uv = m_UV.ToArray();
            m_SharedMesh.colors = m_Colours.ToArray();
            m_SharedMesh.triangles = m_Indices.ToArray();
            m_SharedMesh.RecalculateBounds();

            // The renderer takes the first quad's material even if that quad was skipped as
            // invisible.
            if (quadamount > 0) 
                m_Renderer.sharedMaterial = m_Quads[0].m_Material;

            m_GameInstance.m_DebugInfo.m_QuadBatchesRebuiltPerFrame++;

            // Setting sharedMesh to null and back makes the mesh collider take in the new
            // vertices; a box collider is left as it is.
            if (m_Collider != null && m_Collider is MeshCollider)
            {
                m_Collider = m_Object.GetComponent<MeshCollider>();
                ((MeshCollider)m_Collider).sharedMesh = null;
                ((MeshCollider)m_Collider).sharedMesh = m_Filter.sharedMesh;
            }

            m_Dirty = false;
        }

        /// <summary>
        /// Writes the point turned about the quad centre into _newposition; with a zero angle it
        /// copies the point and keeps its z, otherwise z is set to 0.
        /// </summary>
        void MoveAroundPointWithAngle(ref Vector3 _newposition, Vector3 _point, float _angle, float _sin, float _cos)
        {
            if (_angle == 0.0f)
            {
                _newposition = _point;
                return;
            }

            _angle = 360.0f - _angle;
            _angle *= Mathf.Deg2Rad;

            m_Sin = _sin;
            m_Cos = _cos;

            // With an angle of 90 the caller passes sin -1 and cos 0, so (1, 0) becomes (0, -1), a
            // clockwise turn in y-up space.
            _newposition.x = m_Cos * _point.x - m_Sin * _point.y;
            _newposition.y = m_Sin * _point.x + m_Cos * _point.y;
            _newposition.z = 0.0f;
        }

        /// <summary>
        /// Turns the whole batch's GameObject, and with it the mesh and any collider, on or off.
        /// </summary>
        public void Show(bool _value)
        {
            m_Object.SetActive(_value);
        }

        /// <summary>
        /// Adds a mesh collider when the current collider is missing or not a mesh collider, which
        /// replaces the stored reference; an existing one is cleared and given the filter's mesh
        /// again so it picks up new geometry.
        /// </summary>
        public void AddMeshCollider()
        {
            if (!(m_Collider is MeshCollider))
            {
                m_Collider = m_Object.AddComponent<MeshCollider>();
            }
            else
            {
                ((MeshCollider)m_Collider).sharedMesh = null;
            }
            ((MeshCollider)m_Collider).sharedMesh = m_Filter.sharedMesh;
        }

        /// <summary>
        /// Adds a box collider only when the batch has no collider of any kind.
        /// </summary>
        public void AddBoxCollider()
        {
            if (m_Collider == null)
            {
                m_Collider = m_Object.AddComponent<BoxCollider>();
            }
        }

        /// <summary>
        /// Refreshes each quad's bounds and refills the vertex list, but no mesh is set and no
        /// colours, UVs or indices are added.
        /// </summary>
        public void RecalculateBounds()
        {
            // Runs only after Rebuild has cached the mesh, and unlike Rebuild it takes in
            // invisible quads too.
            if (m_SharedMesh != null)
            {
                m_Vertices.Clear();
                int quadamount = m_Quads.Count;
                for (int i = 0; i < quadamount; i++)
                {
                    m_TempQuad = m_Quads[i];
                    if (m_TempQuad.m_AllowScreenPositionCalculation)
                    {
                        if (m_TempQuad.m_UseActualScreenSize)
                        {
                            m_ScrOffset.x = Screen.width / 2.0f;
                            m_ScrOffset.y = Screen.height / 2.0f;
                        }
                        else
                        {
                            m_ScrOffset.x = m_GameInstance.m_fDesignedWidth / 2.0f;
                            m_ScrOffset.y = m_GameInstance.m_fDesignedHeight / 2.0f;
                        }
                    }
                    else
                    {
                        m_ScrOffset = m_BlankVector;
                    }

                    m_QuadPos.x = m_TempQuad.m_Position.x - m_ScrOffset.x;
                    m_QuadPos.y = m_ScrOffset.y - m_TempQuad.m_Position.y;
                    m_QuadPos.z = m_TempQuad.m_ZOverride;

                    switch (m_TempQuad.m_Anchor)
                    {
                        case enums._ORIGIN.TopLeft:
                            {
                                float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                                m_QuadPos.y = m_ScrOffset.y - TempHeight - m_TempQuad.m_Position.y;
                            }
                            break;

                        case enums._ORIGIN.TopCenter:
                            {
                                float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                                m_QuadPos.x = m_TempQuad.m_Position.x;
                                m_QuadPos.y = m_ScrOffset.y - TempHeight - m_TempQuad.m_Position.y;
                            }
                            break;

                        case enums._ORIGIN.BottomLeft:
                            {
                                m_QuadPos.y = -(m_GameInstance.m_CameraHeight / 2.0f) + m_TempQuad.m_Position.y;
                            }
                            break;

                        // Here x is the screen offset minus position.x and y has no camera-height
                        // term; with offset (512, 384) and position (10, 20) the quad goes to
                        // (502, -364). There is no TopRight case, so such quads keep the default
                        // position.
                        case enums._ORIGIN.BottomRight:
                            {
                                m_QuadPos.x = m_ScrOffset.x - m_TempQuad.m_Position.x;
                                m_QuadPos.y = -m_ScrOffset.y + m_TempQuad.m_Position.y;
                            }
                            break;

                        case enums._ORIGIN.BottomCenter:
                            {
                                m_QuadPos.x = m_TempQuad.m_Position.x;
                                float TempHeight = 0.0f - (m_GameInstance.m_CameraHeight - m_GameInstance.m_fDesignedHeight) / 2.0f;
                                m_QuadPos.y = -m_ScrOffset.y + TempHeight + m_TempQuad.m_Position.y;
                            }
                            break;
                        case enums._ORIGIN.Center:
                            {
                                m_QuadPos.x = 0.0f;
                                m_QuadPos.y = 0.0f;
                            }
                            break;
                    }

                    if (!m_TempQuad.m_AllowScreenPositionCalculation)
                    {
                        m_QuadPos.y = m_TempQuad.m_Position.y;
                    }

                    if (m_TempQuad.m_Origin == enums._ORIGIN.TopLeft)
                    {
                        m_QuadPos.x += m_TempQuad.m_Size.x / 2.0f;
                        m_QuadPos.y -= m_TempQuad.m_Size.y / 2.0f;
                    }

                    float angle = m_TempQuad.m_RotationAngle + m_TempQuad.m_RotationOffset;
                    float radians = (360.0f - angle) * Mathf.Deg2Rad;
                    m_Sin = Mathf.Sin(radians);
                    m_Cos = Mathf.Cos(radians);
                    
                    m_QuadPos += m_TempQuad.Offset;

                    // for the first vertix tl
                    MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[1], angle, m_Sin, m_Cos);
                    m_Vertices.Add(m_TempPos + m_QuadPos);

                    // for the second vertix tr
                    MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[0], angle, m_Sin, m_Cos);
                    m_Vertices.Add(m_TempPos + m_QuadPos);

                    // for the third vertix br
                    MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[3], angle, m_Sin, m_Cos);
                    m_Vertices.Add(m_TempPos + m_QuadPos);

                    // for the fourth vertix bl
                    MoveAroundPointWithAngle(ref m_TempPos, m_TempQuad.m_SingleVerts[2], angle, m_Sin, m_Cos);
                    m_Vertices.Add(m_TempPos + m_QuadPos);

                    if (m_TempQuad.m_RotationOffset == 0.0f)
                    {
                        m_TempQuad.m_RenderBounds = new Bounds(m_QuadPos, new Vector3(m_TempQuad.m_Size.x, m_TempQuad.m_Size.y, 0.5f));
                    }
                    else if (m_TempQuad.m_RotationOffset == 90.0f)
                    {
                        m_TempQuad.m_RenderBounds = new Bounds(m_QuadPos, new Vector3(m_TempQuad.m_Size.y, m_TempQuad.m_Size.x, 0.5f));
                    }
                }
            }
        }
    }
}
