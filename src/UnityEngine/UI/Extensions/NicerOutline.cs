/*
 * Draws an outline around a UI graphic by stamping eight shifted, tinted copies of its mesh
 * beneath the original: four diagonal, two horizontal and two vertical. ModifyMesh expands the
 * triangle stream, and ApplyShadow makes room and delegates to ApplyShadowZeroAlloc. The property
 * setters mark the graphic's vertices dirty so the mesh is rebuilt with the new settings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
    public class NicerOutline : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);        
        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                // Each axis is clamped to between -600 and 600, and an unchanged value returns
                // before dirtying the mesh.
                if (value.x > 600) value.x = 600;
                if (value.x < -600) value.x = -600;
                if (value.y > 600) value.y = 600;
                if (value.y < -600) value.y = -600;

                if (m_EffectDistance == value)
                    return;

                m_EffectDistance = value;

                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set
            {
                m_UseGraphicAlpha = value;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            UIVertex vt;

            // Doubling the capacity up front keeps the Add calls below from reallocating the list
            // partway through the loop.
            var neededCpacity = verts.Count * 2;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            // Each vertex in range is appended unchanged at the end while its own slot is
            // overwritten with the shifted, tinted copy. The block therefore becomes shadow, and
            // the untouched original moves past it.
            for (var i = start; i < end; ++i)
            {
                vt = verts[i];
                verts.Add(vt);

                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                var newColor = color;
                if (m_UseGraphicAlpha)
                    newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            var neededCpacity = verts.Count * 2;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            // Replace resizeTextMinSize variable with maxTextSize for Text fields (lower effect quality on maximum size)
            Text text = GetComponent<Text>();
            float curveScale = 1f;
            if (text && text.resizeTextForBestFit)
                curveScale = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);

            // Adjust position according to Graphic scale
            float scaleX = effectDistance.x * curveScale;
            float scaleY = effectDistance.y * curveScale;

            int start = 0;
            int end = verts.Count;
            // Each pass shifts the last block, which holds the original glyphs, and appends a
            // fresh original copy. For one quad of 6 vertices the stream grows from 6 to 12 and on
            // up to 54, ending with eight outline blocks followed by the original, which is drawn
            // last and sits on top.
            ApplyShadow(verts, effectColor, start, verts.Count, scaleX, scaleY);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, scaleX, -scaleY);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -scaleX, scaleY);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -scaleX, -scaleY);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, scaleX, 0f);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -scaleX, 0f);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0f, scaleY);

            start = end;
            ApplyShadow(verts, effectColor, start, verts.Count, 0f, -scaleY);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
