/*
 * Base for components that show chord images and highlight one of them.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractChordChooser : MonoBehaviour
{
    public abstract void SetChordImages(string[] chords);
    public abstract void SetSelectedChord(int index);
}
