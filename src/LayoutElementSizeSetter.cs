/*
 * Once in Awake, copies the reference RectTransform's width into this object's LayoutElement
 * minWidth, keeps that width for GetMinWidth, and sets sizeSet.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class LayoutElementSizeSetter : MonoBehaviour {
    public RectTransform referenceTransform;
    public bool sizeSet;

    private float minWidth;

    void Awake () {
        minWidth = referenceTransform.rect.width;
        GetComponent<LayoutElement>().minWidth = minWidth;
        sizeSet = true;
    }

    public float GetMinWidth() {
        return minWidth;
    }
}
