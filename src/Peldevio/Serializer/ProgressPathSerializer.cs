/*
 * Writes a progress path to PlayerPrefs under PlayerPrefsKey as JSON. The JSON holds a version, a
 * UTC round-trip timestamp, and, for each step with completed activities, its uid and each
 * activity's unified type id and key. The work is synchronous, and success is called after the
 * string is stored.
 */
using System;
using Peldevio.Utility;
using SimpleJSON;
using Peldevio.Activity;

namespace Peldevio.Serializer
{	
    public class ProgressPathSerializer : IProgressPathSerializer
    {
        public void Serialize(IProgressPath path, Action success = null, Action<Exception> failure = null, Action<float> progress = null)
        {
            JSONNode jsonData = JSONNode.Parse("{}");

            jsonData["version"] = "1";
            jsonData["timestamp"] = DateTime.Now.ToUniversalTime().ToString("O");

            int j = 0;

            foreach (var step in path.Steps)
            {
                // Steps with no completed activities are left out, and j advances only for written
                // steps so the array stays dense. For example, counts 0, 2, 1 are written at
                // indices 0 and 1.
                if (step.CompletedActivityCount > 0)
                {
                    jsonData["steps"][j]["uid"] = step.Uid;

                    int k = 0;

                    foreach (IActivity activity in step.CompletedActivities)
                    {
                        // ProgressPathDeserializer only resolves type strings that match its case
                        // labels.
                        jsonData["steps"][j]["completedActivities"][k]["type"] = UnifiedActivityTypes.UnifiedIdForActivity(activity);
                        jsonData["steps"][j]["completedActivities"][k]["key"] = activity.Key;

                        k++;
                    }

                    j++;
                }
            }

            UnityEngine.PlayerPrefs.SetString(this.PlayerPrefsKey, jsonData.ToString());

            if (success != null)
                success();
        }

        public string PlayerPrefsKey { get; set; }
        public IActivityPool ActivityPool { get; set; }

    }
}
