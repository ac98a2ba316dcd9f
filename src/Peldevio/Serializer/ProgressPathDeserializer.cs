/*
 * Rebuilds a ProgressPath from JSON stored in PlayerPrefs under PlayerPrefsKey, in the layout
 * ProgressPathSerializer writes. Each stored activity's type string selects a typed lookup in
 * ActivityPool using its stored key. When nothing is stored, success receives a path with no
 * steps, and StepForUid later fills in entries on demand. Success is called synchronously before
 * Deserialize returns.
 */
using System;
using Peldevio.Activity;
using Peldevio.Utility;
using System.Collections.Generic;

namespace Peldevio.Serializer
{
    public class ProgressPathDeserializer : IProgressPathDeserializer
    {
        public void Deserialize(Action<IProgressPath> success, Action<Exception> failure = null, Action<float> progress = null)
        {
            List<IProgressPathStep> steps = new List<IProgressPathStep>();
            
            // PlayerPrefsKey must be set before this call.
            if (UnityEngine.PlayerPrefs.HasKey(this.PlayerPrefsKey))
            {
                var jsonData = SimpleJSON.JSONNode.Parse(UnityEngine.PlayerPrefs.GetString(this.PlayerPrefsKey));

                for (int i = 0; i < jsonData["steps"].Count; i++)
                {
                    IList<IActivity> activities = new List<IActivity>();

                    for (int j = 0; j < jsonData["steps"][i]["completedActivities"].Count; j++)
                    {
                        string type = jsonData["steps"][i]["completedActivities"][j]["type"];

                        // Each type string picks the activity interface used for the pool lookup;
                        // a type string that matches no case adds nothing for that entry.
                        switch (type)
                        {
                            case "peldevio.activity.SongPlay":
                                {
                                    // The key is taken from the JSON node as a string and resolved
                                    // by the activity pool.
                                    activities.Add(this.ActivityPool.ActivityForKey<ISongPlayActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }

                            case "peldevio.activity.Video":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<IVideoActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }

                            case "peldevio.activity.CapoExercise":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<ICapoExerciseActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }

                            case "peldevio.activity.ChordBeatExercise":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<IChordBeatExerciseActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }
                                
                            case "peldevio.activity.CustomSong":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<ICustomSongActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }
                                
                            case "peldevio.activity.FingerPickingExercise":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<IFingerPickingExerciseActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }

                            case "peldevio.activity.StrummingExercise":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<IStrummingExerciseActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }

                            case "peldevio.activity.OneMinuteChangesExercise":
                                {
                                    activities.Add(this.ActivityPool.ActivityForKey<IOneMinuteChangesExerciseActivity>(jsonData["steps"][i]["completedActivities"][j]["key"]));
                                    break;
                                }
                        }

                        // This Add runs once per completed activity, so a step with n activities
                        // yields n Step objects with the same uid. Each copies the shared list as
                        // it stands, holding 1, 2 … n activities. ProgressPath's Steps setter
                        // keeps the last one per uid, the one holding all n. A stored step with no
                        // activities adds nothing.
                        steps.Add(new ProgressPath.Step { Uid = jsonData["steps"][i]["uid"], CompletedActivities = activities });
                    }
                }
            }

            if (success != null)
                success(new ProgressPath { Steps = steps });
        }

        public string PlayerPrefsKey { get; set; }
        public IActivityPool ActivityPool { get; set; }
    }
}
