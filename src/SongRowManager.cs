/*
 * Settings shared by the song rows of the player: the row length relative to the game panel, the
 * swiper offset, the chord policy that decides which chords ripple, and automatic ripples.
 */
using UnityEngine;

public class SongRowManager : MonoBehaviour
{
    [Range(0f, 1f)]
    public float relativeRowLength = 1f;
    public float swiperFineTuner = 0f;
    [Tooltip("Needs to implement IChordPolicy")]
    public MonoBehaviour chordPolicy;

    private bool autoRipple = true;

    public bool AutoRipple
    {
        get { return autoRipple; }
        set
        {
            autoRipple = value;
            foreach (UISongRow row in GetComponentsInChildren<UISongRow>(true))
            {
                row.autoRipple = value;
            }
        }
    }
}
