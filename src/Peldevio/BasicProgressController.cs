/*
 * Loads the activity result history, the progress scheme and the progress path through injected
 * deserializers, then hands scheme and path to the ProgressManager. It keeps storage current by
 * writing the whole history or path back each time either reports a change. Loading runs as a
 * coroutine that polls a shared list of finished deserializers. The path is only read after the
 * history manager has been installed in the activity pool. Step selection is routed to the
 * ProgressManager when the step has access, and otherwise to onAccessDeniedForStep.
 */
#define UTILITY_LOG_MESSAGE
using System;
using Peldevio.Activity;
using System.Collections.Generic;
using Peldevio.Serializer;
using UnityEngine.Events;

using Peldevio.Utility;

namespace Peldevio
{
	public abstract class BasicProgressController : BasicControllerBehaviour
    {
        [UnityEngine.Header("Managers")]
        [UnityEngine.SerializeField] ProgressManager progressManager;
        [UnityEngine.SerializeField] BasicActivityPoolBehaviour activityPool;

        [UnityEngine.Header("Access events")]
        public UnityEventWithProgressStep onAccessDeniedForStep;
        
        [UnityEngine.Header("Loading events")]
        public UnityEngine.Events.UnityEvent onBeginLoading;
        public UnityEngine.Events.UnityEvent onEndLoading;

        public ProgressManager ProgressManager
        {
            get { return this.progressManager; }
            set { this.progressManager = value; }
        }

        public BasicActivityPoolBehaviour ActivityPool
        {
            get { return this.activityPool; }
            set { this.activityPool = value; }
        }

        public IProgressSchemeDeserializer SchemeDeserializer { get; set; }
        public IProgressPathSerializer PathSerializer { get; set; }
        public IProgressPathDeserializer PathDeserializer { get; set; }
        public IDeserializer<IActivityResultHistoryManager> HistoryManagerDeserializer { get; set; }
        public ISerializer<IActivityResultHistoryManager> HistoryManagerSerializer { get; set; }

        /// <summary>
        /// Coroutine meant to be run by Unity's coroutine runner. The yield right after
        /// onBeginLoading lets one frame pass before any deserializer starts.
        /// </summary>
        protected System.Collections.IEnumerator PerformLoad(System.Action complete = null)
        {
            this.onBeginLoading.Invoke();
            yield return null;

            IProgressPath progressPath = null;
            IProgressScheme progressScheme = null;

            // Each success callback adds its deserializer to this list, so its count and contents
            // record which of the three loads has finished. Only success callbacks are passed;
            // failure and progress are given as null.
            List<object> finished = new List<object>();
            this.HistoryManagerDeserializer.Deserialize((IActivityResultHistoryManager manager) =>
                {
                    this.ActivityPool.HistoryManager = manager;
                    // From here on every history change goes through OnHistoryChanged and rewrites
                    // the stored history.
                    this.ActivityPool.HistoryManager.OnHistoryChanged += this.OnHistoryChanged;
                    finished.Add(this.HistoryManagerDeserializer);
                }, null, null);

            this.SchemeDeserializer.Deserialize((IProgressScheme scheme) =>
                {
                    progressScheme = scheme;
                    finished.Add(this.SchemeDeserializer);
                }, null, null);

            // The path deserializer resolves completed activities through the activity pool, so it
            // starts only after the history manager callback has run.
            while (!finished.Contains(this.HistoryManagerDeserializer))
                yield return null;

            PathDeserializer.Deserialize((IProgressPath path) =>
                {
                    progressPath = path;
                    progressPath.OnCompletedActivityCountChanged += this.OnCompletedActivityCountChanged;
                    finished.Add(this.PathDeserializer);
                }, null, null);
            
            // Three entries means history, scheme and path have all reported back; the scheme may
            // still be pending at the previous wait.
            while (finished.Count < 3)
                yield return null;

            // Initialize discards the ProgressManager's previous steps, so they are rebuilt from
            // this scheme and path on the next read of Steps.
            this.ProgressManager.Initialize(progressScheme, progressPath);

            if (complete != null)
                complete.Invoke();
            
            this.onEndLoading.Invoke();
        }

        /// <summary>
        /// Any change to one history causes the whole history manager to be serialized.
        /// </summary>
        protected void OnHistoryChanged(IActivityResultHistory history)
        {
            this.SerializeHistory();
        }

        /// <summary>
        /// Any change in a path step's completed-activity count causes the whole path to be
        /// serialized again.
        /// </summary>
        protected void OnCompletedActivityCountChanged(IProgressPathStep step)
        {
            this.SerializePath();
        }

        protected void SerializePath()
        {
            this.PathSerializer.Serialize(this.ProgressManager.Path);
        }

        protected void SerializeHistory()
        {
            this.HistoryManagerSerializer.Serialize(this.ActivityPool.HistoryManager);
        }

        public virtual void OnProgressChanged()
        {
            this.DisplayProgress(this.ProgressManager.Steps);
        }

        /// <summary>
        /// Access is the value held by the step, which is refreshed only when its IAccess raises
        /// OnAccessChanged.
        /// </summary>
        public virtual void OnSelectedStep(ProgressManager.IStep step)
        {
            if (step.Access)
            {
                this.ProgressManager.OnSelectedStep(step);
            }
            else
            {
                this.onAccessDeniedForStep.Invoke(step);
            }
        }

        public abstract void DisplayProgress(IList<ProgressManager.IStep> steps);
    }
}
