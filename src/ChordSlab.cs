/*
 * Holds references to one chord's button, its images and its click behaviours.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordSlab : MonoBehaviour
{
    public Image chordButtonImage;
    public Button chordButton;
    public Image chordSheetImage;

    public SoundOnClickScript soundOnClick;
    public OpenWebpageOnClick openWebpageOnClick;
}
