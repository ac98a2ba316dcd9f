using System;
using System.Collections.Generic;
using Melnovel.Implementation;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Serializer;
using SimpleJSON;
using UnityEngine;

namespace Melnovel
{
    /// <summary>
    /// Json activity result history manager deserializer
    /// </summary>
    public class ActivityResultHistoryManagerDeserializer : BasicActivityResultHistoryManagerDeserializer<JSONNode, JSONNode>
    {
        /// <summary>
        /// Full history node
        /// </summary>
        private JSONNode historyNode;

        /// <summary>
        /// Activity id / identifier
        /// </summary>
        private System.Collections.Generic.List<JSONNode> historyIndentifierList = new List<JSONNode>();

        /// <summary>
        /// Playerpref key
        /// </summary>
        public string PlayerPrefsKey { get; set; }

        /// <summary>
        /// Activity pool
        /// </summary>
        public IActivityPool ActivityPool { get; set; }

        /// <summary>
        /// Load, find and load the serialized string
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        protected override void Load(Action success, Action<Exception> failure = null, Action<float> progress = null)
        {
            // Must have player prefs key
            if (string.IsNullOrEmpty(PlayerPrefsKey))
            {
                throw new Exception("PlayerPrefs key is not set");
            }

            // Have player prefs history
            if (PlayerPrefs.HasKey(PlayerPrefsKey))
            {
                // Get root node
                historyNode = JSONNode.Parse(PlayerPrefs.GetString(PlayerPrefsKey));

                // Get activity identifiers (key, type)
                for (int i = 0; i < historyNode["activities"].Count; i++)
                {
                    // Add activity to map, with set of results
                    historyIndentifierList.Add(historyNode["activities"][i]);
                }
            }

            // Success?
            if (success != null)
            {
                success();
            }

            // Release objects
            historyNode = null;
            historyIndentifierList.Clear();
        }

        /// <summary>
        /// Return list of activity identifiers, interpreted as json nodes
        /// </summary>
        protected override IEnumerable<JSONNode> ActivityIdentifiers { get { return historyIndentifierList; } }

        /// <summary>
        /// Return type for identifer or throw IncompatibleActivityTypeException for unity typeid
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        protected override Type TypeForIdentifier(JSONNode identifier)
        {
            // Unified id
            string typeId = (string)identifier["type"];

            // Return unified type
            return UnifiedActivityTypes.UnifiedTypeForUnifiedId(typeId);
        }

        /// <summary>
        /// Return the key for the identifier
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        protected override string KeyForIdentifier(JSONNode identifier)
        {
            return (string)identifier["key"];
        }

        /// <summary>
        /// Return the serialized string containing the results of this activity.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        protected override IEnumerable<JSONNode> SerializedResultsForActivity(JSONNode identifier)
        {
            // Portable results
            List<JSONNode> results = new List<JSONNode>();

            // Results array
            JSONArray resultsArray = identifier["results"].AsArray;

            // Portable result for each
            for (int i = 0; i < resultsArray.Count; i++)
            {
                // Result and type
                JSONNode result = resultsArray[i];
                result["type"] = identifier["type"];
                results.Add(result);
            }

            // Done
            return results;
        }

        /// <summary>
        /// Deserialize the serialized result into an activity result
        /// </summary>
        /// <param name="result">Result.</param>
        protected override IActivityResult DeserializeSerializedResult(JSONNode result)
        {
            // Switch on the type
            switch (result["type"].Value)
            {
                // Song play activity
                case "peldevio.activity.SongPlay":
                    return ParseActivityResult(new SongPlayActivityResult(), result);

                // Video lesson activity
                case "peldevio.activity.Video":
                    return ParseActivityResult(new DurationActivityResult(), result);

                // Capo exercise
                case "peldevio.activity.CapoExercise":
                    return ParseActivityResult(new BooleanActivityResult(), result);

                // Chord beat exercise
                case "peldevio.activity.ChordBeatExercise":
                    return ParseActivityResult(new ChordChangeExerciseActivityResult(), result);

                // Custom song
                case "peldevio.activity.CustomSong":
                    return ParseActivityResult(new BooleanActivityResult(), result);

                // Finger pick exercise
                case "peldevio.activity.FingerPickingExercise":
                    return ParseActivityResult(new BooleanActivityResult(), result);

                // Strum exercise
                case "peldevio.activity.StrummingExercise":
                    return ParseActivityResult(new BooleanActivityResult(), result);

                // One minute changes
                case "peldevio.activity.OneMinuteChangesExercise":
                    return ParseActivityResult(new ChordChangeExerciseActivityResult(), result);
                    
                // Unknown
                default:
                    throw new IncompatibleActivityTypeIdException { id = result["type"].Value };
            }
        }

        /// <summary>
        /// Parse the properties of an activity result
        /// </summary>
        /// <returns>The activity result.</returns>
        /// <param name="activityResult">Activity result.</param>
        /// <param name="json">Json.</param>
        private IActivityResult ParseActivityResult(IActivityResult activityResult, JSONNode json)
        {
            // Chord change exercise
            if (activityResult is ChordChangeExerciseActivityResult)
            {
                // Cast to proper type
                ChordChangeExerciseActivityResult chordChangeExerciseActivityResult = activityResult as ChordChangeExerciseActivityResult;
                chordChangeExerciseActivityResult.ChordsPerMinute = json["chordsPerMinute"].AsInt;
            }

            // Boolean activity
            if (activityResult is BooleanActivityResult)
            {
                // Cast to proper type
                BooleanActivityResult booleanActivityResult = activityResult as BooleanActivityResult;
                booleanActivityResult.Completed = json["completed"].AsBool;
            }

            // Duration
            if (activityResult is DurationActivityResult)
            {
                // Cast to proper type, parse as UtC
                DurationActivityResult durationActivityResult = activityResult as DurationActivityResult;
                durationActivityResult.Duration = json["duration"].AsFloat;
                durationActivityResult.Timestamp = DateTime.ParseExact(json["timestamp"], "O", null);
            }
            
            // Song play result
            if (activityResult is SongPlayActivityResult)
            {
                // Cast to proper type
                SongPlayActivityResult songPlayActivityResult = activityResult as SongPlayActivityResult;
                songPlayActivityResult.Assessment = json["assessment"].AsInt;
            }

            // Configurable activity
            if (activityResult is ConfigurationActivityResult)
            {
                // Cast to proper type
                ConfigurationActivityResult configurationActivityResult = activityResult as ConfigurationActivityResult;
                configurationActivityResult.Configuration = json["configuration"].AsInt;
            }

            // Done
            return activityResult;
        }
    }
}
