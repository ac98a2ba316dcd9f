using UnityEngine;

/// <summary>
/// Controller for Store guitar advertisement panel.
/// </summary>
public class MenuWindowPanel : MonoBehaviour {
    /// <summary>
    /// Veltato AD's texture data.
    /// </summary>
    public GameObject veltatoAdTexture;

    public GuitarCodeBranding guitarCodeBranding;

}
