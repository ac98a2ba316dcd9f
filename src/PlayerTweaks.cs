/*
 * Holds four row alpha values that can be set on the component.
 */
using UnityEngine;

public class PlayerTweaks : MonoBehaviour
{
  public float[] rowAlphas = new float[4];
}
