/*
 * Swaps the sprite of a target Image by looking up a name in an inspector list, and also sets its
 * alpha and aspect preservation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageSwitcher : MonoBehaviour
{
    [Serializable]
    public class NamedImage
    {
        public string ImageName;
        public Sprite ImageReference;
    }

    public Image m_targetObject;
    public List<NamedImage> m_namedImageList;

    public void ChangeTargetToSprite(string spriteName)
    {
        m_targetObject.sprite = GetSpriteByName(spriteName);
    }

    public void SetAlpha(float newAlpha)
    {
        // Color is a struct, so it is copied, changed and assigned back for the Image to see the
        // new alpha.
        Color targetsColour = m_targetObject.color;
        targetsColour.a = newAlpha;
        m_targetObject.color = targetsColour;
    }

    private Sprite GetSpriteByName(string name)
    {
        // Uses the first entry whose name matches exactly; with no match it returns null.
        return m_namedImageList.Find(p => p.ImageName == name)?.ImageReference;
    }

    public void SetAspectEnforcement(bool newValue)
    {
        m_targetObject.preserveAspect = newValue;
    }
}
