/*
 * Marks an activity as done by giving it a fixed result chosen by its unified id, timestamped now
 * with zero configuration. Pass/fail exercise kinds get a completed boolean result, and
 * chord-change kinds record 40 chords per minute. A song play records assessment 2, and a video
 * gets a boolean result with a 5 second duration. An id not listed in the switch leaves the
 * activity untouched.
 */
using System;
using System.Collections.Generic;
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class ActivityCompletion : BasicObject
    {
        static Dictionary<string, int> xm;
        public static void CompleteActivity(IActivity activity)
        {
            // The unified id, not the runtime type, picks the case, so the id must match the
            // activity's implementation class for the as-cast below to yield an object.
            var key = UnifiedActivityTypes.UnifiedIdForActivity(activity);
            switch (key)
            {
                case "peldevio.activity.CapoExercise":
                    (activity as Implementation.CapoExerciseActivity).Result = new BooleanActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        Completed = true
                    };

                    break;
                // Chord beat uses the same chord-change result type as one-minute changes below,
                // both at 40 chords per minute.
                case "peldevio.activity.ChordBeatExercise":

                    (activity as Implementation.ChordBeatExerciseActivity).Result = new Melnovel.Implementation.ChordChangeExerciseActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        ChordsPerMinute = 40
                    };
                    break;
                // Custom songs are completed like a plain pass/fail exercise.
                case "peldevio.activity.CustomSong":

                    (activity as Implementation.CustomSongActivity).Result = new BooleanActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        Completed = true
                    };

                    break;
                case "peldevio.activity.FingerPickingExercise":

                    (activity as Implementation.FingerPickingExerciseActivity).Result = new BooleanActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        Completed = true
                    };

                    break;
                case "peldevio.activity.OneMinuteChangesExercise":

                    (activity as Implementation.OneMinuteChangesExerciseActivity).Result = new Melnovel.Implementation.ChordChangeExerciseActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        ChordsPerMinute = 40
                    };
                    break;
                // Song play stores an assessment value instead of a completion flag.
                case "peldevio.activity.SongPlay":
                    (activity as Implementation.SongPlayActivity).Result = new Melnovel.Implementation.SongPlayActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        Assessment = 2
                    };
                    break;
                case "peldevio.activity.StrummingExercise":
                    (activity as Implementation.StrummingExerciseActivity).Result = new BooleanActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 0f,
                        Configuration = 0,
                        Completed = true
                    };

                    break;
                // Unlike the other boolean cases, Completed is left at its default and Duration is
                // 5 rather than 0.
                case "peldevio.activity.Video":
                    (activity as Implementation.VideoActivity).Result = new BooleanActivityResult
                    {
                        Timestamp = DateTime.Now,
                        Duration = 5f,
                        Configuration = 0
                    };
                    break;
            }
        }
    }
}
