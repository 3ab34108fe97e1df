using UnityEngine;
using System.Collections.Generic;
using fenrolio;

/// <summary>
/// Pool of every UIQuadObject. Add hands out a free quad; Delete, and the destruction of its batch,
/// give it back. Instance is set in Awake, so this must sit on a scene object before anything
/// builds quads.
/// </summary>
public class UIQuadManager : MonoBehaviour
{
    private static UIQuadManager m_Instance = null;
    public static UIQuadManager Instance
    {
        get { return m_Instance; }
    }

    private List<UIQuadObject> m_Quads = new List<UIQuadObject>();

    /// <summary>
    /// How many quads the pool holds, used or free.
    /// </summary>
    public int m_ReserveQuads;

    void Awake()
    {
        m_Instance = this;
    }

    /// <summary>
    /// The quad joins no batch here; callers add it to one, or ForceUpdate batches it by material.
    /// The texture becomes the material's main texture.
    /// </summary>
    public UIQuadObject Add(Material _material, Texture2D _texture, float _zoverride)
    {
        UIQuadObject quad = null;
        for (int i = 0; i < m_Quads.Count; i++)
        {
            if (!m_Quads[i].m_Used)
            {
                quad = m_Quads[i];
                break;
            }
        }
        if (quad == null)
        {
            quad = new UIQuadObject();
            m_Quads.Add(quad);
            m_ReserveQuads = m_Quads.Count;
        }

        quad.Use(_material, _zoverride);
        if (_material != null && _texture != null)
            _material.mainTexture = _texture;

        return quad;
    }

    public void Delete(UIQuadObject _quad)
    {
        if (_quad == null) return;

        if (_quad.QuadBatch != null)
            UIQuadBatcher.Instance.RemoveFromBatch(_quad.QuadBatch, _quad);
        _quad.m_Used = false;
    }

    public void CalcQuadArrays(UIQuadObject _quad)
    {
        _quad.CalcArrays();
    }

    public void RebuildMesh(UIQuadObject _quad)
    {
        CalcQuadArrays(_quad);
        if (_quad.QuadBatch != null)
        {
            _quad.QuadBatch.m_Dirty = true;
            _quad.QuadBatch.Rebuild();
        }
    }

    /// <summary>
    /// Puts every quad in use that has no batch into the first batch with its material, or a new
    /// one named after it, and marks every batch holding a quad in use dirty.
    /// </summary>
    public void ForceUpdate()
    {
        for (int i = 0; i < m_Quads.Count; i++)
        {
            UIQuadObject quad = m_Quads[i];
            if (!quad.m_Used) continue;

            if (quad.QuadBatch == null)
            {
                CQuadBatch batch = UIQuadBatcher.Instance.GetBatchUsingSameMaterial(quad);
                if (batch == null)
                    UIQuadBatcher.Instance.AddToNewBatch(quad.Name, quad);
                else
                    batch.Add(quad);
            }
            quad.Dirty = true;
        }
    }
}
