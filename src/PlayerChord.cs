/*
 * References to one chord's image and its ripple image, with their transforms.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerChord : MonoBehaviour {

  public Image chordImage;
  public RectTransform chordTransform;

  public Image rippleImage;
  public RectTransform rippleTransform;
  
}
