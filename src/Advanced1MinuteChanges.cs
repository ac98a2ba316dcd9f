/*
 * Profile log record for this exercise, filled from the constructor's name, tries, score and
 * timestamp.
 */
using System;
using UnityEngine;

public class Advanced1MinuteChanges : ProfileLog
{
    
    public Advanced1MinuteChanges(string name, int tries, int score, String timeStamp)
    {
        this.name = name;
        this.tries = tries;
        this.score = score;
        this.timeStamp = timeStamp;
    }

}
