using UnityEngine;

public class ChordPracticeResult : BasicBehaviour
{
    public interface IResult
    {
        string Chord { get; }
        float Score { get; }

        int DetectedCount { get; }
        int TotalCount { get; }
    }
}
