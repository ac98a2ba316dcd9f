/*
 * Scrolls a row of song-name labels from right to left in a continuous loop. Start creates one
 * BannerMember label for each string, spaced evenly through a shared cycle. Update moves a
 * position counter forward every frame and passes the current fraction of the cycle to each label,
 * which works out its own x position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollBannerController : MonoBehaviour
{
    /// <summary>
    /// Number of labels that fit across the banner's width; sets each label's width and the length
    /// of the scroll path.
    /// </summary>
    public float textsPerScreen;
    [Range(0.1f, 2f)]
    public float speed;
    /// <summary>
    /// Advanced by speed every frame and wrapped at 1000, so one full cycle takes 1000/speed
    /// frames.
    /// </summary>
    public float position;
    public Font font;
    public int fontSize;
    public Color fontColor;
    public string[] songNameStrings;
    List<BannerMember> songNames = new List<BannerMember>();

    /// <summary>
    /// A single label. Its anchors and pivot are at the parent's top-right corner, so x = 0 puts
    /// the label's left edge on the banner's right edge.
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(Text))]
    public class BannerMember : MonoBehaviour
    {
        public float offset;
        public float factor;
        RectTransform rect;
        float anchorX;
        float anchorY;
        float anchorXmax;
        float anchorYmax;

        public void Setup(string name, float offset, float anchorX, float anchorY, float maxX, float width,
            Font font, int fontSize, Color color)
        {
            gameObject.name = name;
            this.anchorX = anchorX;
            this.anchorY = anchorY;
            this.anchorXmax = maxX;
            this.offset = offset;
            rect = gameObject.GetComponent<RectTransform>();
            rect.localScale = new Vector3(1f, 1f, 1f);
            rect.pivot = new Vector2(0, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.anchorMin = new Vector2(1, 1);
            rect.sizeDelta = new Vector2(width, 70);
            var textmember = gameObject.GetComponent<Text>();
            textmember.text = gameObject.name;
            textmember.alignment = TextAnchor.MiddleCenter;
            textmember.font = font;
            textmember.fontSize = fontSize;
            textmember.color = color;
        }

        /// <summary>
        /// The cycle is in [0,1) and the offset is below 1, so one subtraction brings the factor
        /// back into range. The label then moves from anchorX to -anchorXmax. With cycle 0.9 and
        /// offset 0.25, the factor becomes 0.15.
        /// </summary>
        public void UpdatePos(float cycle)
        {
            factor = cycle + offset;
            if (factor > 1)
            {
                factor--;
            }
            rect.anchoredPosition = new Vector2(Mathf.Lerp(anchorX, -anchorXmax, factor), anchorY);
        }
    }

    void Start()
    {
        int n = songNameStrings.Length;
        float parentWidth = gameObject.GetComponent<RectTransform>().rect.width
            * (Screen.width / Screen.height >= 1f ? 1f : 2f);

        for (int i = 0; i < n; i++)
        {
            GameObject songtext = new GameObject("Test");
            songtext.transform.SetParent(transform);
            songtext.AddComponent<BannerMember>();
            // Offsets i/n spread the labels evenly. With n=4, textsPerScreen=2 and a width of 800,
            // each label is 400 wide and travels 1600. A 0.25 offset is then 400 px, so the labels
            // sit edge to edge.
            songtext.GetComponent<BannerMember>().Setup(songNameStrings[i], (float)i / n, 0, 0,
                parentWidth * (n / textsPerScreen), parentWidth / textsPerScreen, font, fontSize, fontColor);

            songNames.Add(songtext.GetComponent<BannerMember>());
        }
    }

    void Update()
    {
        position += speed;
        position = position % 1000;

        if (songNames.Count > 0)
        {
            foreach (BannerMember b in songNames)
            {
                // Every label gets the same cycle fraction in [0,1) and adds its own offset.
                b.UpdatePos(position / 1000);
            }
        }
    }
}
