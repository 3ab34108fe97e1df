/*
 * Keeps the named quad batches of the scene, rebuilds the dirty ones in FixedUpdate and counts
 * their quads, and lets callers find batches by name, material or mouse click. Batches are created
 * through Add, which builds each batch's GameObject before setting its material, and are removed
 * through Destroy, which also keeps m_BatchCount in step with the list. Name lookups compare names
 * case-insensitively, and OnGUI can list every batch with its quad count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace fenrolio
{
    public class UIQuadBatcher : MonoBehaviour
    {
        /// <summary>
        /// Set in Start rather than Awake, so it is still null for code that runs before this
        /// component's first frame.
        /// </summary>
        private static UIQuadBatcher m_Instance = null;
        public static UIQuadBatcher Instance
        {
            get { return m_Instance; }
        }

        private List<CQuadBatch> m_Batches = new List<CQuadBatch>();
        public List<CQuadBatch> Batches
        {
            get { return m_Batches; }
        }

        public bool m_ShowDebugData;

        /// <summary>
        /// Mirrors m_Batches.Count and is reset by Add and both Destroy methods; the name lookups
        /// and FixedUpdate loop up to it instead of up to the list count.
        /// </summary>
        public int m_BatchCount;
        public int m_QuadCount;

        void Start()
        {
            m_Instance = this;
            m_Style.alignment = TextAnchor.MiddleRight;
            m_Style.normal.textColor = Color.black;
        }

        private Rect m_TempRect = new Rect();
        private GUIStyle m_Style = new GUIStyle();
        void OnGUI()
        {
            if (m_ShowDebugData)
            {
                for (int i = 0; i < m_Batches.Count; i++)
                {
                    // Labels run down the right side 16 pixels apart; batch 2 goes at y 56, 234
                    // pixels in from the right edge.
                    m_TempRect.Set((float)Screen.width - 234.0f, 24.0f + (float)i * 16.0f, 200.0f, 32.0f);
                    GUI.Label(m_TempRect, "Batch: " + m_Batches[i].Name + " [Amount: " + m_Batches[i].Count + "]", m_Style);
                }
            }
        }

        /// <summary>
        /// Rebuilds each dirty batch and totals the quads of all batches, visible or not, into
        /// m_QuadCount.
        /// </summary>
        void FixedUpdate()
        {
            m_QuadCount = 0;
            for (int i = 0; i < m_BatchCount; i++)
            {
                if (m_Batches[i].m_Dirty)
                    m_Batches[i].Rebuild();
                m_QuadCount += m_Batches[i].m_Quads.Count;
            }
        }

        /// <summary>
        /// The equal-length check plus a case-insensitive substring search amounts to a
        /// case-insensitive equality test: "hud" matches "HUD" but not "HUD2"; the first match
        /// wins.
        /// </summary>
        public CQuadBatch Get(string _name)
        {
            for (int i = 0; i < m_BatchCount; i++)
            {
                if(m_Batches[i].Name.Length == _name.Length) 
                    if (m_Batches[i].Name.IndexOf(_name, StringComparison.OrdinalIgnoreCase) != -1)
                        return m_Batches[i];
            }
            return null;
        }

        public CQuadBatch Add(string _name, UnityEngine.Material _material)
        {
            CQuadBatch t_CQuadBatch = new CQuadBatch();
            t_CQuadBatch.Name = _name;
            t_CQuadBatch.AddComponents(_material);
            t_CQuadBatch.MaterialPtr = _material;
            m_Batches.Add(t_CQuadBatch);

            m_BatchCount = m_Batches.Count;
    
            return t_CQuadBatch;
        }
        
        /// <summary>
        /// Creates the batch with the object's material, adds the object and sets the material
        /// again.
        /// </summary>
        public CQuadBatch AddToNewBatch(string _name, UIQuadObject _object)
        {
            CQuadBatch t_NewBatch = Add(_name, _object.MaterialPtr);
            t_NewBatch.Name = _name;
            t_NewBatch.Add(_object);

            t_NewBatch.MaterialPtr = _object.MaterialPtr;

            return t_NewBatch;
        }

        /// <summary>
        /// Adds to the first batch with a matching name; when there is none the object is not added
        /// anywhere.
        /// </summary>
        public void AddToBatch(string _name, UIQuadObject _object)
        {
            for (int i = 0; i < m_BatchCount; i++)
            {
                if (m_Batches[i].Name.Length == _name.Length) 
                    if (m_Batches[i].Name.IndexOf(_name, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        m_Batches[i].Add(_object);
                        return;
                    }
            }
        }

        /// <summary>
        /// Marks the object unused and the batch dirty, so the next FixedUpdate rebuilds the mesh
        /// without it.
        /// </summary>
        public void RemoveFromBatch(CQuadBatch _batch, UIQuadObject _object)
        {
            if (_object != null)
            {
                _object.m_Used = false;
                _batch.Remove(_object);
                _batch.m_Dirty = true;
            }
        }
        public void UnloadBatchTexture(CQuadBatch _batch)
        {
        }
        /// <summary>
        /// Finds the batch by reference, tears it down and drops it from the list; a batch that is
        /// not listed is left alone.
        /// </summary>
        public void Destroy(CQuadBatch _batch, bool _destroygameobjects = true)
        {
            if (_batch == null) return;

            for (int i = 0; i < m_Batches.Count; i++)
            {
                if (m_Batches[i] == _batch)
                {
                    m_Batches[i].Destroy(_destroygameobjects);
                    m_Batches.RemoveAt(i);

                    m_BatchCount = m_Batches.Count;
                    return;
                }
            }
        }

        public void Destroy(string _name, bool _destroygameobjects)
        {
            for (int i = 0; i < m_BatchCount; i++)
            {
                if(m_Batches[i].Name.Length == _name.Length) 
                    if (m_Batches[i].Name.IndexOf(_name, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        for (int j = 0; j < m_Batches[i].Quads.Count; j++)
                        {
                            m_Batches[i].Quads[j].Used = false;
                        }

                        m_Batches[i].Destroy(_destroygameobjects);
                        m_Batches.RemoveAt(i);

                        m_BatchCount = m_Batches.Count;
                        return;
                    }
            }
        }
        /// <summary>
        /// Returns the first batch whose material is the same Unity object, or null.
        /// </summary>
        public CQuadBatch GetBatchUsingSameMaterial(UIQuadObject _object)
        {
            
            for (int i = 0; i < m_Batches.Count; i++)
            {
                if (m_Batches[i].MaterialPtr == _object.MaterialPtr)
                {
                    return m_Batches[i];
                }
            }
            return null;
        }
        public CQuadBatch GetBatchUsingSameMaterial(UnityEngine.Material _material)
        {
            
            for (int i = 0; i < m_Batches.Count; i++)
            {
                if (m_Batches[i].MaterialPtr == _material)
                {
                    return m_Batches[i];
                }
            }
            return null;
        }

        public void Destroy()
        {

        }

        /// <summary>
        /// Casts a ray up to 1000 units from the 2D camera through the clicked point and returns
        /// the batch whose GameObject owns the nearest collider hit, or null; only batches given a
        /// collider can be hit.
        /// </summary>
        public CQuadBatch DoesClickHitMeshCollider()
        {
            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = Game.Instance.Camera2DComponent.ScreenPointToRay(CGame_Controller.Instance.ClickedPosition);

            if (Physics.Raycast(ray, out hit, 1000.0f))
            {
                if (hit.collider != null)
                {
                    for (int i = 0; i < m_BatchCount; i++)
                    {
                        if (m_Batches[i].ObjectPtr == hit.collider.gameObject)
                        {
                            return m_Batches[i];
                        }
                    }
                }
            }
            return null;
        }
    }
}
