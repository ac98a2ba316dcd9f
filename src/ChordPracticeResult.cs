/*
 * Declares what a chord practice result reports: chord, score and detection counts.
 */
using UnityEngine;

public class ChordPracticeResult : Peldevio.BasicBehaviour
{
    public interface IResult
    {
        string Chord { get; }
        float Score { get; }

        int DetectedCount { get; }
        int TotalCount { get; }
    }
}
