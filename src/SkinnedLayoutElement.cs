/*
 * Copies anchors, pivot, anchored position and size from the skin's layout template of the same
 * name onto its own RectTransform. It does this on Awake and, in play mode, whenever the skin
 * changes. With no matching template the transform is left untouched. The manager's edit-mode
 * refresh does not call this component.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used for UI elements whose layout has been defined by a skin.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class SkinnedLayoutElement : MonoBehaviour
{
    /// <summary>
    /// The name of the element in the skin textures.
    /// </summary>
    public string elementName;

    /// <summary>
    /// Fetched on first use, so UpdateLayout also works when called before Awake.
    /// </summary>
    RectTransform transform;

    void Awake()
    {
        if (Application.isPlaying)
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }
        OnSkinWasChanged();
    }

    public void OnSkinWasChanged()
    {
        UpdateLayout();
    }

    public void UpdateLayout()
    {
        if (transform == null)
        {
            transform = GetComponent<RectTransform>();
        }

        var skinTransform = SkinManager.Instance.GetLayout(elementName);
        if (skinTransform != null)
        {
            transform.anchorMin = skinTransform.anchorMin;
            transform.anchorMax = skinTransform.anchorMax;
            transform.pivot = skinTransform.pivot;
            transform.anchoredPosition = skinTransform.anchoredPosition;
            transform.sizeDelta = skinTransform.sizeDelta;
        }
    }

    void OnDestroy()
    {
        // Instance returns null when no manager object is found, so the unsubscribe is guarded.
        if (SkinManager.Instance != null)
        {
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
        }
    }
}
