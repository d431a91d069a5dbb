using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Effects/Shake Letters", 14)]
    public class ShakeLettersEffect : BaseMeshEffect
    {
        [SerializeField]
        private bool m_RandomizeColor = false;
        [SerializeField]
        private float m_Amount = 1f;
        [SerializeField]
        private Vector2 m_DirectionFactor = new Vector2(0f, 1f);
        [Range(0f, 1f)]
        [SerializeField]
        private float m_ColorFactor = 1f;

        private List<UIVertex> vertexOutput = new List<UIVertex>();
        private readonly Color32 whiteColor = Color.white;

        protected ShakeLettersEffect()
        {
        }

        public float amount
        {
            get { return m_Amount; }
            set
            {
                m_Amount = value;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        public Vector2 directionFactor
        {
            get { return m_DirectionFactor; }
            set
            {
                if (m_DirectionFactor == value)
                {
                    return;
                }
                m_DirectionFactor = value;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        public bool randomizeColor
        {
            get { return m_RandomizeColor; }
            set
            {
                if (m_RandomizeColor == value)
                {
                    return;
                }
                m_RandomizeColor = value;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        public float colorFactor
        {
            get { return m_ColorFactor; }
            set
            {
                m_ColorFactor = value;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        protected void Update()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected void ApplyShake(List<UIVertex> verts, float amount, int start, int end, float xFactor, float yFactor)
        {
            int neededCapacity = verts.Count * 2;
            if (verts.Capacity < neededCapacity)
            {
                verts.Capacity = neededCapacity;
            }
            for (int i = start; i + 6 - 1 < end; i += 6)
            {
                Vector2 delta = UnityEngine.Random.insideUnitCircle * amount;
                delta.x *= xFactor;
                delta.y *= yFactor;
                UIVertex uIVertex;
                if (randomizeColor)
                {
                    Color src = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                    float value = colorFactor * UnityEngine.Random.value;
                    for (int j = 0; j < 6; j++)
                    {
                        uIVertex = vertexOutput[i + j];
                        Vector3 position = uIVertex.position;
                        position.x += delta.x;
                        position.y += delta.y;
                        uIVertex.position = position;
                        uIVertex.color = UpdateColor(uIVertex.color, src, value);
                        verts[i + j] = uIVertex;
                    }
                }
                else
                {
                    for (int k = 0; k < 6; k++)
                    {
                        uIVertex = vertexOutput[i + k];
                        Vector3 position2 = uIVertex.position;
                        position2.x += delta.x;
                        position2.y += delta.y;
                        uIVertex.position = position2;
                        verts[i + k] = uIVertex;
                    }
                }
            }
        }

        protected void ApplyShake(VertexHelper vh, float amount, int start, int end, float xFactor, float yFactor)
        {
            vh.GetUIVertexStream(vertexOutput);
            for (int i = start; i + 6 - 1 < end; i += 6)
            {
                Vector2 delta = UnityEngine.Random.insideUnitCircle * amount;
                delta.x *= xFactor;
                delta.y *= yFactor;
                UIVertex uIVertex;
                if (randomizeColor)
                {
                    Color src = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                    float value = colorFactor * UnityEngine.Random.value;
                    for (int j = 0; j < 6; j++)
                    {
                        uIVertex = vertexOutput[i + j];
                        Vector3 position = uIVertex.position;
                        position.x += delta.x;
                        position.y += delta.y;
                        uIVertex.position = position;
                        uIVertex.color = UpdateColor(uIVertex.color, src, value);
                        vh.SetUIVertex(uIVertex, i + j);
                    }
                }
                else
                {
                    for (int k = 0; k < 6; k++)
                    {
                        uIVertex = vertexOutput[i + k];
                        Vector3 position2 = uIVertex.position;
                        position2.x += delta.x;
                        position2.y += delta.y;
                        uIVertex.position = position2;
                        vh.SetUIVertex(uIVertex, i + k);
                    }
                }
            }
        }

        protected Color32 UpdateColor(Color32 color, Color newColor, float value)
        {
            return (Color32)((Color)color * Color.Lerp(whiteColor, newColor, value));
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!this.IsActive())
            {
                return;
            }
            vh.GetUIVertexStream(vertexOutput);
            ApplyShake(vertexOutput, amount, 0, vertexOutput.Count, directionFactor.x, directionFactor.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(vertexOutput);
        }
    }
}
