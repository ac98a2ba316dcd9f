// Stand-in for the Unity engine: UI text labels (the string and its settings; nothing is laid out).
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = "";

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

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public float lineSpacing { get; set; } = 1f;

        public bool resizeTextForBestFit { get; set; }

        public int resizeTextMinSize { get; set; } = 10;

        public int resizeTextMaxSize { get; set; } = 40;

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_Generator == null)
                    m_Generator = new TextGenerator();
                m_Generator.fontSizeUsedForBestFit = resizeTextForBestFit ? Mathf.Clamp(fontSize, resizeTextMinSize, resizeTextMaxSize) : fontSize;
                return m_Generator;
            }
        }
    }
}
