/*
 * Loads a sprite from a Resources path into an Image whenever the object is enabled, and releases
 * it through Resources.UnloadAsset when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextureLoader : MonoBehaviour
{
    public string texturePath;  // could be added as argument in the future

    public Image image;

    void OnEnable()
    {
        image.sprite = Resources.Load<Sprite>(texturePath);
    }

    void OnDisable()
    {
        var sprite = image.sprite;
        // The image is cleared before unloading so it no longer refers to the sprite.
        image.sprite = null;
        Resources.UnloadAsset(sprite);
    }

}
