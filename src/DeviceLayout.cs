/*
 * Once, at Awake, copies the full RectTransform layout of either the phone or the tablet template
 * onto every target, taking the tablet template when DevicePolicy.IsIpad is true. Anchors are set
 * before anchoredPosition and sizeDelta because those two values are measured relative to the
 * anchors.
 */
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
        RectTransform deviceTransform = (!DevicePolicy.IsIpad) ? this.phoneTransform : this.tabletTransform;
        foreach (RectTransform target in this.targetTransforms)
        {
            target.anchorMin = deviceTransform.anchorMin;
            target.anchorMax = deviceTransform.anchorMax;
            target.anchoredPosition = deviceTransform.anchoredPosition;
            target.sizeDelta = deviceTransform.sizeDelta;
            target.pivot = deviceTransform.pivot;
            target.localRotation = deviceTransform.localRotation;
            target.localScale = deviceTransform.localScale;
        }
    }
}
