using System.Collections.Generic;
using UnityEngine;

public abstract class MusicalFeatureEvaluator : Peldevio.BasicBehaviour
{
    /*
    * The idea is to rank songs based on their level of chord repetition.
    * Song complexity is determined by both the number of chords in the song and the amount of chord integration of that chord set
    * (each time a chord is changed from one to the other in a song that counts as 1 integration).
    * D7 -> Am7 = 1 integration.
    */
    public virtual float SongCost(Song song, ChordLevel chordLevel, ChordCostDelegate chordCost)
    {
        float cost_fast = 0;
        float cost_slow = 0;
        float cost_max = 0;

        // go through each chord and its change between it and the next chord, and calculate the score
        foreach (KeyValuePair<Song.ChordChange, Song.ChordChangeStatistics> elem in song.chordChangeToStatistics)
        {
            Song.ChordChange chordChange = elem.Key;
            Song.ChordChangeStatistics chordChangeStats = elem.Value;
            string src_name = (chordLevel == ChordLevel.Advanced) ? ChordService.StandardizedChord(chordChange.Source) : ChordService.SimplifiedChord(chordChange.Source);
            string trg_name = (chordLevel == ChordLevel.Advanced) ? ChordService.StandardizedChord(chordChange.Target) : ChordService.SimplifiedChord(chordChange.Target);

            // Don't count repeated chords/chord integrations
            if (src_name != trg_name) {
                float fast_weight = chordChangeStats.fastWeight;
                float slow_weight = chordChangeStats.slowWeight;
                float max_weight = chordChangeStats.maxWeight;

                float change_score = 2 * chordCost(trg_name) + ChordChangeCost(src_name, trg_name); //x2 chordCost because both the source and target chords make the chord integration cost

                cost_fast += fast_weight * change_score;
                cost_slow += slow_weight * change_score;
                if ((change_score * max_weight) > cost_max)
                    cost_max = change_score * max_weight;
            }
        }
        cost_fast /= song.chordNames.Count;
        cost_slow /= song.chordNames.Count;
        // as chord repetition is the more common characteristic, the
        // chord integration cost is weighed a lot less.
        float FAST_COST_WEIGHT = 1;
        float SLOW_COST_WEIGHT = 1;
        float MAX_COST_WEIGHT = .5f;
        float UNIQUE_CHORD_WEIGHT = .3f;
        float INTEGRATION_WEIGHT = .2f;

        float cost_fast_score = (cost_fast * FAST_COST_WEIGHT) * 100 / 8;
        float cost_slow_score = (cost_slow * SLOW_COST_WEIGHT) * 100 / 8;
        float cost_max_score = (cost_max * MAX_COST_WEIGHT) * 100 / 100;
        float cost_unique_score = (song.chordNames.Count * UNIQUE_CHORD_WEIGHT) * 100 / 7;
        float cost_integration_score = (song.chordChangeToStatistics.Count * INTEGRATION_WEIGHT) * 100 / 20;

        return (cost_fast_score + cost_slow_score + cost_max_score + cost_unique_score + cost_integration_score);
    }

    public delegate float ChordCostDelegate(string chord);

    // score a chord based on it's alphabetical name
    public abstract float ChordCost(string chord);
    // score the change between two chords based on their relative changes in difficulty and number of letter changes
    public abstract float ChordChangeCost(string src, string trg);
}
