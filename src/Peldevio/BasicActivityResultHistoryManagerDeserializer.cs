/*
 * Builds an activity result history manager from data that a subclass loads and describes.
 * Deserialize first calls Load, and only inside Load's success callback does it read the abstract
 * members: it lists the activity identifiers, maps each one to a type and key to get a history,
 * and pushes that activity's deserialized results into it. The failure and progress callbacks are
 * passed to Load unchanged.
 */
using Peldevio.Activity;
using Peldevio.Serializer;
using System;
using System.Collections.Generic;
using Peldevio.Utility.Collections;

namespace Peldevio
{
    public abstract class BasicActivityResultHistoryManagerDeserializer<I, R> : IDeserializer<IActivityResultHistoryManager>
    {
        /// <summary>
        /// Implementations must call success only once the data behind ActivityIdentifiers and
        /// SerializedResultsForActivity can be read, because Deserialize queries them inside that
        /// callback.
        /// </summary>
        protected abstract void Load(Action success, Action<Exception> failure = null, Action<float> progress = null);

        public void Deserialize(Action<IActivityResultHistoryManager> success, Action<Exception> failure = null, Action<float> progress = null)
        {
            this.Load(() =>
                {
                    ActivityResultHistoryManager manager = new ActivityResultHistoryManager();

                    foreach (var identifier in this.ActivityIdentifiers)
                    {
                        IMutableActivityResultHistory history = manager.HistoryForTypeAndKey(this.TypeForIdentifier(identifier), this.KeyForIdentifier(identifier));

                        // Results are pushed in the reverse of the order the subclass yields them,
                        // so the first result yielded is the last one pushed into the history.
                        foreach (var serializedResult in this.SerializedResultsForActivity(identifier).Reverse())
                        {
                            history.Push(this.DeserializeSerializedResult(serializedResult));
                        }
                    }

                    // A null success callback is allowed; the manager is then built and dropped.
                    if (success != null)
                        success(manager);
                }, failure, progress);
        }

        protected abstract IEnumerable<I> ActivityIdentifiers { get; }

        protected abstract Type TypeForIdentifier(I identifier);

        protected abstract string KeyForIdentifier(I identifier);

        protected abstract IEnumerable<R> SerializedResultsForActivity(I identifier);

        protected abstract IActivityResult DeserializeSerializedResult(R result);
    }
}
