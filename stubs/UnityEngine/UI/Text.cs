// Stand-in for the Unity engine: UI text labels (the string and its settings; nothing is laid out).
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private Font m_Font;
        [SerializeField]
        private int m_FontSize = 14;
        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField]
        private float m_LineSpacing = 1f;
        [SerializeField]
        private bool m_BestFit;
        [SerializeField]
        private int m_MinSize = 10;
        [SerializeField]
        private int m_MaxSize = 40;

        private TextGenerator m_Generator;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                var newText = value ?? "";
                if (m_Text == newText)
                    return;
                m_Text = newText;
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMinSize
        {
            get { return m_MinSize; }
            set { m_MinSize = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_Generator == null)
                    m_Generator = new TextGenerator();
                m_Generator.fontSizeUsedForBestFit = m_BestFit ? Mathf.Clamp(m_FontSize, m_MinSize, m_MaxSize) : m_FontSize;
                return m_Generator;
            }
        }
    }
}
