// Stand-in for the Unity engine (UnityEngine.UI mesh effects): a vertex helper that really keeps vertices and triangles; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Verts.Clear();
            m_Indices.Clear();
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Verts[i] = vertex;
        }

        /// <summary>Writes one vertex per triangle corner.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in m_Indices)
            {
                stream.Add(m_Verts[index]);
            }
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (UIVertex vertex in verts)
            {
                m_Indices.Add(m_Verts.Count);
                m_Verts.Add(vertex);
            }
        }
    }

    /// <summary>
    /// Unlike Unity's BaseMeshEffect, which marks its graphic's vertices dirty when it is enabled
    /// or disabled, this stub has no such hooks, so nothing here makes ModifyMesh run.
    /// </summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        private Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null)
                {
                    m_Graphic = GetComponent<Graphic>();
                }
                return m_Graphic;
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
