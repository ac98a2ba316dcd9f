/*
 * Profile log record for the beat exercise, filled from the constructor's name, tries, score and
 * timestamp.
 */
using System;
using UnityEngine;

public class AdvancedBeatExercise : ProfileLog {
    public AdvancedBeatExercise (string name, int tries, int score, String timeStamp)
    {
        this.name = name;
        this.tries = tries;
        this.score = score;
        this.timeStamp = timeStamp;
    }
}
