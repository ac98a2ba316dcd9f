// Stand-in for the Unity engine: UI vertex streams and the effects that modify them.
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
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in m_Indices)
                stream.Add(m_Vertices[index]);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (var vertex in verts)
            {
                m_Indices.Add(m_Vertices.Count);
                m_Vertices.Add(vertex);
            }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        protected virtual Vector2[] Offsets
        {
            get { return new[] { m_EffectDistance }; }
        }

        // Puts a tinted copy of the mesh beneath it at each offset.
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            var result = new List<UIVertex>();
            foreach (var offset in Offsets)
            {
                foreach (var vertex in verts)
                {
                    var copy = vertex;
                    copy.position += new Vector3(offset.x, offset.y, 0f);
                    copy.color = effectColor;
                    result.Add(copy);
                }
            }
            result.AddRange(verts);
            vh.Clear();
            vh.AddUIVertexTriangleStream(result);
        }
    }

    public class Outline : Shadow
    {
        protected override Vector2[] Offsets
        {
            get
            {
                var d = base.Offsets[0];
                return new[] { d, new Vector2(d.x, -d.y), new Vector2(-d.x, d.y), -d };
            }
        }
    }
}
