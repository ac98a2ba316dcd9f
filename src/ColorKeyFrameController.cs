/*
 * Each frame, blends a graphic's colour between the two keyframes on either side of the pagination
 * controller's fractional position.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorKeyFrameController : MonoBehaviour
{
    #region Public Fields
    /// <summary>
    /// The color of this graphic will be adjusted with the animation
    /// </summary>
    public MaskableGraphic targetColor;

    /// <summary>
    /// Key frames for color animation
    /// </summary>
    public Color[] keyFrames;

    /// <summary>
    /// OnboardingPaginationController
    /// </summary>
    public Peldevio.PaginationController paginationController;
    #endregion

    #region Private Fields
    private int key;
    #endregion

    #region Unity Methods
    private void Update()
    {
        key = (int)paginationController.activePosition;
        // For example, activePosition 2.5 gives key 2 and a colour halfway between keyFrames[2]
        // and keyFrames[3]. keyFrames must hold one more entry than the last page index.
        var value = Color.Lerp(keyFrames[key], keyFrames[Mathf.Min(key + 1, keyFrames.Length - 1)], paginationController.activePosition - key);

        //colorController
        targetColor.color = value;
    }
    #endregion

}
