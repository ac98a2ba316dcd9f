/*
 * Keeps the capo fret of the vertical fretboard. Whoever moves the capo sets capoPos and change;
 * the next Update reports the new fret. CapoIncrement gives the capo's offset from the first fret.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class VerticalFingerPositionsManager : MonoBehaviour
{
    public int fretCount = 12;
    public int capoPos;
    public bool change;
    public UnityEventWithInt onCapoChanged;

    public float CapoIncrement()
    {
        return GetComponent<RectTransform>().rect.width * (capoPos - 1) / fretCount;
    }

    private void Update()
    {
        if (change)
        {
            change = false;
            onCapoChanged.Invoke(capoPos);
        }
    }
}
