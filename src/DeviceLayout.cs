using System.Collections.Generic;
using UnityEngine;

public class DeviceLayout : MonoBehaviour
{
    [SerializeField]
    private RectTransform phoneTransform;

    [SerializeField]
    private RectTransform tabletTransform;

    [SerializeField]
    private List<RectTransform> targetTransforms;

    private void Awake()
    {
        RectTransform rectTransform = (!DevicePolicy.IsIpad) ? this.phoneTransform : this.tabletTransform;
        foreach (RectTransform rectTransform2 in this.targetTransforms)
        {
            rectTransform2.anchorMin = rectTransform.anchorMin;
            rectTransform2.anchorMax = rectTransform.anchorMax;
            rectTransform2.anchoredPosition = rectTransform.anchoredPosition;
            rectTransform2.sizeDelta = rectTransform.sizeDelta;
            rectTransform2.pivot = rectTransform.pivot;
            rectTransform2.localRotation = rectTransform.localRotation;
            rectTransform2.localScale = rectTransform.localScale;
        }
    }
}
