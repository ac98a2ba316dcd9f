/*
 * A fretboard and tuner skin unlocked at a player tier: Resources names of the fretboard
 * background and tuner headstock, the sprites and colours of the tuner, and a preview image.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomFretboard
{
    public int playerTierToUnlock;
    public Sprite fretboardPreviewImage;

    [Header("Fretboard")]
    public string fretboardBackground;
    public Color fretboardLabelColor = Color.white;

    [Header("Tuner")]
    public string tunerHeadstock;
    public Sprite tunerPeg;
    public Sprite tunerHandle;
    public Color tunerGuideOnColor = Color.white;
    public Color tunerGuideOffColor = Color.white;
    public Color tunerOnTextColor = Color.white;
    public Color tunerOffTextColor = Color.white;
}
