/*
 * Builds five chord displays from a prefab in Awake, parents them under this object's
 * RectTransform, and exposes them as a list for other code to drive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerChords : MonoBehaviour
{

  private const int ChordCountMax = 5;

  [SerializeField]
  private PlayerChord chordPrefab;

  public List<PlayerChord> Chords { get; private set; }

  private void Awake()
  {
    Chords = new List<PlayerChord>();
    for (int i = 0; i < ChordCountMax; i++)
    {
      PlayerChord chord = Instantiate(chordPrefab);
      chord.GetComponent<RectTransform>().SetParent(GetComponent<RectTransform>(), false);
      Chords.Add(chord);
    }
  }

}
