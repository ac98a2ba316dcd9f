/*
 * Puts one pool per activity kind behind a single IActivityPool and sends each request to the
 * sub-pool for its kind. Step-based calls pick the pool by the step's interface, and key-based
 * calls pick it by the requested activity type. Both check the kinds in the same fixed order and
 * throw when nothing matches. Sub-pools receive a history manager only when the HistoryManager
 * setter here runs.
 */
using System.Collections.Generic;
using Peldevio;
using Peldevio.Activity;


namespace Melnovel
{
    public class ActivityPool : IActivityPool
    {

        /// <summary>
        /// Backing field, written only through HistoryManager so that the sub-pools are updated
        /// with it.
        /// </summary>
        private IActivityResultHistoryManager historyManager;

        /// <summary>
        /// All eight sub-pools are created up front and their setters are private, so the routing
        /// methods never hand back a null pool; none has a history manager until HistoryManager is
        /// set.
        /// </summary>
        public ActivityPool()
        {
            this.CapoExerciseActivityPool = new CapoExerciseActivityPool();
            this.ChordBeatExerciseActivityPool = new ChordBeatExerciseActivityPool();
            this.CustomSongActivityPool = new CustomSongActivityPool();
            this.FingerPickingExerciseActivityPool = new FingerPickingExerciseActivityPool();
            this.OneMinuteChangesExerciseActivityPool = new OneMinuteChangesExerciseActivityPool();
            this.SongPlayActivityPool = new SongPlayActivityPool();
            this.StrummingExerciseActivityPool = new StrummingExerciseActivityPool();
            this.VideoActivityPool = new VideoActivityPool();
        }

        public CapoExerciseActivityPool CapoExerciseActivityPool { get; private set; }
        public ChordBeatExerciseActivityPool ChordBeatExerciseActivityPool { get; private set; }
        public CustomSongActivityPool CustomSongActivityPool { get; private set; }
        public FingerPickingExerciseActivityPool FingerPickingExerciseActivityPool { get; private set; }
        public OneMinuteChangesExerciseActivityPool OneMinuteChangesExerciseActivityPool { get; private set; }
        public SongPlayActivityPool SongPlayActivityPool { get; private set; }
        public StrummingExerciseActivityPool StrummingExerciseActivityPool { get; private set; }
        public VideoActivityPool VideoActivityPool { get; private set; }

        public IActivityResultHistoryManager HistoryManager
        {
            get
            {
                return historyManager;
            }
            set
            {
                historyManager = value;
                // Passed on at once; a sub-pool keeps whatever manager it was last given, so a
                // replacement reaches it only through this setter.
                UpdateHistoryManagers();
            }
        }

        /// <summary>
        /// The null checks guard only the properties; each sub-pool receives the current manager,
        /// including null when the manager is cleared.
        /// </summary>
        private void UpdateHistoryManagers()
        {
            if (CapoExerciseActivityPool != null)
            {
                CapoExerciseActivityPool.HistoryManager = HistoryManager;
            }
            if (ChordBeatExerciseActivityPool != null)
            {
                ChordBeatExerciseActivityPool.HistoryManager = HistoryManager;
            }
            if (CustomSongActivityPool != null)
            {
                CustomSongActivityPool.HistoryManager = HistoryManager;
            }
            if (FingerPickingExerciseActivityPool != null)
            {
                FingerPickingExerciseActivityPool.HistoryManager = HistoryManager;
            }
            if (OneMinuteChangesExerciseActivityPool != null)
            {
                OneMinuteChangesExerciseActivityPool.HistoryManager = HistoryManager;
            }
            if (SongPlayActivityPool != null)
            {
                SongPlayActivityPool.HistoryManager = HistoryManager;
            }
            if (StrummingExerciseActivityPool != null)
            {
                StrummingExerciseActivityPool.HistoryManager = HistoryManager;
            }
            if (VideoActivityPool != null)
            {
                VideoActivityPool.HistoryManager = HistoryManager;
            }
        }

        /// <summary>
        /// Delegates to the sub-pool chosen from T, so a request for one kind never reaches another
        /// kind's pool.
        /// </summary>
        public T ActivityForKey<T>(string key) where T : class, IActivity
        {
            return ActivityPoolType<T>().ActivityForKey<T>(key);
        }

        public IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
        {
            return ActivityPoolForStep(step).ActivitiesForStep(step);
        }

        /// <summary>
        /// Same routing as ActivitiesForStep; what the universe holds beyond the step's own
        /// activities is up to each sub-pool.
        /// </summary>
        public IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
        {
            return ActivityPoolForStep(step).ActivitiesUniverseForStep(step);
        }

        /// <summary>
        /// Type tests run top to bottom, so a step that implements several step interfaces goes to
        /// the first match; for example, a capo step that is also a video step lands in the capo
        /// pool.
        /// </summary>
        private IActivityPool ActivityPoolForStep(IProgressSchemeStep step)
        {
            if (step is ICapoExerciseStep)
            {
                return this.CapoExerciseActivityPool;
            }
            else if (step is IChordBeatExerciseStep)
            {
                return this.ChordBeatExerciseActivityPool;
            }
            else if (step is ICustomSongExerciseStep)
            {
                return this.CustomSongActivityPool;
            }
            else if (step is IFingerPickingExerciseStep)
            {
                return this.FingerPickingExerciseActivityPool;
            }
            else if (step is IOneMinuteChangesExerciseStep)
            {
                return this.OneMinuteChangesExerciseActivityPool;
            }
            else if (step is ISongPlayExerciseStep)
            {
                return this.SongPlayActivityPool;
            }
            else if (step is IStrummingExerciseStep)
            {
                return this.StrummingExerciseActivityPool;
            }
            else if (step is IVideoLessonStep)
            {
                return this.VideoActivityPool;
            }
            else
            {
                // Any other kind of step is rejected, with the offending step attached to the
                // exception.
                throw new IncompatibleStepException { step = step };
            }
        }

        /// <summary>
        /// Matches when T is the kind interface or any type assignable to it, so both
        /// ICapoExerciseActivity and CapoExerciseActivity resolve to the same pool.
        /// </summary>
        private IActivityPool ActivityPoolType<T>() where T : IActivity
        {
            if (typeof(ICapoExerciseActivity).IsAssignableFrom(typeof(T)))
            {
                return this.CapoExerciseActivityPool;
            }
            else if (typeof(IChordBeatExerciseActivity).IsAssignableFrom(typeof(T)))
            {
                return this.ChordBeatExerciseActivityPool;
            }
            else if (typeof(ICustomSongActivity).IsAssignableFrom(typeof(T)))
            {
                return this.CustomSongActivityPool;
            }
            else if (typeof(IFingerPickingExerciseActivity).IsAssignableFrom(typeof(T)))
            {
                return this.FingerPickingExerciseActivityPool;
            }
            else if (typeof(IOneMinuteChangesExerciseActivity).IsAssignableFrom(typeof(T)))
            {
                return this.OneMinuteChangesExerciseActivityPool;
            }
            else if (typeof(ISongPlayActivity).IsAssignableFrom(typeof(T)))
            {
                return this.SongPlayActivityPool;
            }
            else if (typeof(IStrummingExerciseActivity).IsAssignableFrom(typeof(T)))
            {
                return this.StrummingExerciseActivityPool;
            }
            else if (typeof(IVideoActivity).IsAssignableFrom(typeof(T)))
            {
                return this.VideoActivityPool;
            }
            else
            {
                // A T that fits none of the eight kinds, such as IActivity itself, throws rather
                // than falling back to a pool.
                throw new IncompatibleActivityTypeException<T>();
            }
        }
    }
}
