// Stand-in for the Unity UI Extensions types the project doesn't carry: a line graphic, a vertical page snap and a gradient effect.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get { return m_points; }
            set
            {
                if (m_points == value) return;
                m_points = value;
                SetVerticesDirty();
            }
        }
    }

    // Pages are the children of the scroll view's content, stacked top to bottom, one view high each.
    [RequireComponent(typeof(ScrollRect))]
    public class VerticalScrollSnap : MonoBehaviour
    {
        public int _screens = 1;
        public int _currentPage;

        void Awake()
        {
            var content = GetComponent<ScrollRect>().content;
            if (content != null) _screens = Mathf.Max(1, content.childCount);
        }

        public void ChangePage(int page) => GoToScreen(page);

        public void GoToScreen(int screenIndex)
        {
            if (screenIndex < 0 || screenIndex >= _screens) return;
            _currentPage = screenIndex;
            var content = GetComponent<ScrollRect>().content;
            if (content == null) return;
            float pageHeight = ((RectTransform)transform).rect.height;
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, screenIndex * pageHeight);
        }
    }

    // Tints the graphic's vertices from bottom to top along the gradient.
    public class Gradient2 : BaseMeshEffect
    {
        [SerializeField] Gradient _effectGradient = new Gradient();

        public Gradient EffectGradient
        {
            get { return _effectGradient; }
            set
            {
                _effectGradient = value;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            if (stream.Count == 0 || _effectGradient == null) return;
            float min = float.MaxValue, max = float.MinValue;
            foreach (var v in stream) { min = Mathf.Min(min, v.position.y); max = Mathf.Max(max, v.position.y); }
            for (int i = 0; i < stream.Count; i++)
            {
                var v = stream[i];
                float t = max > min ? (v.position.y - min) / (max - min) : 0f;
                v.color = (Color)v.color * _effectGradient.Evaluate(t);
                stream[i] = v;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(stream);
        }
    }
}
