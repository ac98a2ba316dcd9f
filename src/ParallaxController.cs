/*
 * Shifts background layers left by a fraction, from 0 to 1, of how much wider each layer is than
 * the screen. It also lets content be placed under the first two layers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ParallaxController : MonoBehaviour
{
    #region Public Fields
    public RectTransform[] parallax;
    [Range(0, 1)]
    public float normalizedPosition;
    #endregion

    #region 
    public void Initialize(RectTransform parallax1, RectTransform parallax2 = null)
    {
        parallax1.parent = parallax[0];
        if (parallax2 != null)
        {
            parallax2.parent = parallax[1];
        }
    }
    #endregion

    #region Unity Methods
    private void Update()
    {
        foreach (RectTransform p in parallax)
        {
            // A 1500-wide layer on a 1080-wide screen gives diff 420, so position 0.5 shifts it
            // 210 left.
            var diff = p.rect.width - Screen.width;
            p.anchoredPosition = new Vector2(-normalizedPosition * diff, 0);
        }
    }
    #endregion

    #region Public Methods
    public void SetPosition(float posX)
    {
        normalizedPosition = posX;
    }

    #endregion
}
