/*
 * Writes an activity result history manager into PlayerPrefs as a single JSON string stored under
 * PlayerPrefsKey. The public interface method casts the manager to the concrete
 * ActivityResultHistoryManager and hands it to a private overload. That overload walks each type,
 * then each key of that type, then each result for that type and key. It builds a flat
 * "activities" array with one entry per type/key pair, each holding a "results" array. The success
 * callback runs only after the string has been stored, and failure and progress are not called
 * here.
 */
using System;
using Melnovel.Implementation;
using Peldevio;
using Peldevio.Serializer;
using Peldevio.Activity;
using SimpleJSON;
using UnityEngine;

namespace Melnovel
{
    /// <summary>
    /// Json activity result history manager serializer
    /// </summary>
    public class ActivityResultHistoryManagerSerializer : ISerializer<IActivityResultHistoryManager>
    {
        /// <summary>
        /// Playerpref key
        /// </summary>
        public string PlayerPrefsKey { get; set; }

        /// <summary>
        /// Serialize given manager
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        public void Serialize(IActivityResultHistoryManager manager, Action success = null, Action<Exception> failure = null, Action<float> progress = null)
        {
            // The cast to the concrete ActivityResultHistoryManager makes overload resolution pick
            // the private method, which reads Types, KeysForType and HistoryForTypeAndKey from
            // that class.
            Serialize(manager as ActivityResultHistoryManager, success, failure, progress);
        }

        /// <summary>
        /// Serialize given manager
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        private void Serialize(ActivityResultHistoryManager manager, Action success = null, Action<Exception> failure = null, Action<float> progress = null)
        {
            // Check key
            if (string.IsNullOrEmpty(PlayerPrefsKey))
            {
                // This is thrown instead of being passed to failure, so nothing is written and the
                // caller gets the exception directly.
                throw new Exception("PlayerPrefs key is not set");
            }

            // Root node, root
            JSONNode jsonRoot = JSONNode.Parse("{}");
            // Version marker for the stored format, saved as a string.
            jsonRoot["version"] = "1";
            // Save time in UTC using the "O" round-trip format, the same format the deserializer
            // parses result timestamps with.
            jsonRoot["timestamp"] = DateTime.Now.ToUniversalTime().ToString("O");

            // Walk all activity types, keys
            int index = 0;
            // index counts type/key pairs across all types, so a second type's first key continues
            // at the next free slot and does not restart at 0.
            foreach (Type type in manager.Types)
            {
                foreach (string key in manager.KeysForType(type))
                {
                    // Get type
                    jsonRoot["activities"][index]["type"] = UnifiedActivityTypes.UnifiedIdForUnifiedType(type);
                    // The deserializer reads "type" and "key" back from each entry to rebuild the
                    // activity identity.
                    jsonRoot["activities"][index]["key"] = key;

                    // Results for type and key
                    int resultIndex = 0;
                    // resultIndex restarts at 0 for each type/key pair, so every pair's results
                    // are numbered 0, 1, 2 and so on.
                    foreach (IActivityResult result in manager.HistoryForTypeAndKey(type, key))
                    {
                        // Timestamp
                        jsonRoot["activities"][index]["results"][resultIndex]["timestamp"] = result.Timestamp.ToUniversalTime().ToString("O");

                        // Configuration result
                        if (result is ConfigurationActivityResult)
                        {
                            // These checks are independent ifs, not else-ifs, so a result matching
                            // several classes gets every matching field. All values are written as
                            // strings.
                            jsonRoot["activities"][index]["results"][resultIndex]["configuration"] = ((ConfigurationActivityResult)result).Configuration.ToString();
                        }

                        // Duration activity
                        if (result is DurationActivityResult)
                        {
                            // The deserializer reads this back with AsFloat.
                            jsonRoot["activities"][index]["results"][resultIndex]["duration"] = ((DurationActivityResult)result).Duration.ToString();
                        }

                        // Boolean
                        if (result is BooleanActivityResult)
                        {
                            jsonRoot["activities"][index]["results"][resultIndex]["completed"] = ((BooleanActivityResult)result).Completed.ToString();
                        }

                        // Song play result
                        if (result is SongPlayActivityResult)
                        {
                            // The deserializer reads this back with AsInt.
                            jsonRoot["activities"][index]["results"][resultIndex]["assessment"] = ((SongPlayActivityResult)result).Assessment.ToString();
                        }

                        // Chords per minute
                        if (result is ChordChangeExerciseActivityResult)
                        {
                            jsonRoot["activities"][index]["results"][resultIndex]["chordsPerMinute"] = ((ChordChangeExerciseActivityResult)result).ChordsPerMinute.ToString();
                        }

                        // Result index
                        resultIndex++;
                    }

                    // Item index
                    index++;
                }
            }

            // Record history as string in players prefs
            PlayerPrefs.SetString(PlayerPrefsKey, jsonRoot.ToString());

            // Success
            if (success != null)
            {
                // Runs only after PlayerPrefs.SetString has stored the whole document.
                success();
            }
        }
    }
}
