/*
 * Combines a progress scheme, which defines steps and their dependencies, with a progress path,
 * which records completed activities per step uid, into live IStep objects. These are built lazily
 * on the first read of Steps after Initialize. The manager attaches to each selected activity's
 * events. When the current step's scheme accepts a performed activity's result, it records the
 * activity in the path, which may complete the step. A completed step's OnCompletedStep reaches
 * the steps that depend on it and can unlock them, which can cascade further. Access must be set
 * before Steps is read, because each step queries it when constructed.
 */
using System.Collections.Generic;
using Peldevio.Utility;
using Peldevio.Activity;

namespace Peldevio
{
    public class ProgressManager : BasicBehaviour
    {
        public UnityEventWithProgressStep onSelectedStep;
        public UnityEngine.Events.UnityEvent onProgressChanged;
        public UnityEventWithActivity onSelectedActivity;
        public UnityEventWithActivity onFinishedActivity;

        IProgressScheme scheme;
        IProgressPath path;
        IAccess access;
        IList<IStep> steps;
        IStep currentStep;
        /// <summary>
        /// Uids of steps already counted as complete; it keeps OnCompletedStep from firing twice
        /// for one uid until Initialize clears it.
        /// </summary>
        HashSet<string> completedUids = new HashSet<string>();

        public IProgressScheme Scheme
        {
            get { return this.scheme; }
            private set
            {
                if (this.scheme != null)
                {
                    
                }

                this.scheme = value;

                if (this.scheme != null)
                {
                    
                }
            }
        }

        public IProgressPath Path
        {
            get { return this.path; }
            private set
            {
                if (this.path != null)
                {
                    
                }

                this.path = value;

                if (this.path != null)
                {
                    
                }
            }
        }

        public IAccess Access
        {
            get { return this.access; }
            set { this.access = value; }
        }

        /// <summary>
        /// Steps are built once per Initialize and then cached. Building reads Scheme, Path and
        /// Access, so all three must be set. Path.StepForUid creates an empty path entry for any
        /// uid with no saved progress, so every scheme step gets a state.
        /// </summary>
        public IList<IStep> Steps
        {
            get
            {
                if (this.steps == null)
                {
                    this.steps = new List<IStep>();

                    Dictionary<string, IStep> uidToStep = new Dictionary<string, IStep>();

                    // Accumulate steps from scheme according to order
                    foreach (var schemeStep in this.Scheme.Steps)
                    {
                        // With a duplicate uid in the scheme, both steps are added to the list,
                        // but the dictionary keeps only the last one, so dependencies on that uid
                        // resolve to it.
                        uidToStep[schemeStep.Uid] = new StepImplementation(schemeStep, this.Path.StepForUid(schemeStep.Uid), this.Access);
                        this.steps.Add(uidToStep[schemeStep.Uid]);
                    }

                    // Setup dependencies
                    foreach (var step in this.steps)
                    {
                        (step as StepImplementation).Dependencies = DependenciesForStep(step, uidToStep);
                        (step as StepImplementation).OnUnlockedStep += (IStep s) =>
                        {
                            // Unlocking is reported to lock listeners first.
                            if (s.OnLockChangedForStep != null)
                            {
                                s.OnLockChangedForStep(s);
                            }

                            // A step unlocked by its dependencies may already have enough
                            // completed activities; this check then counts it as complete, which
                            // in turn notifies the steps depending on it.
                            this.OnCompletedDependencyForStep(step);
                        };
                    }

                    // Update dependency states
                    foreach (var step in this.steps)
                        (step as StepImplementation).UpdateUnlockStatus();

                    // Steps that are already unlocked and complete at build time are added to
                    // completedUids silently, with no OnCompletedStep, so saved progress is not
                    // announced again as new completions.
                    foreach (var step in this.steps)
                    {
                        if (step.Unlocked && step.IsComplete)
                        {
                            this.completedUids.Add(step.Uid);
                        }
                    }
                }

                return this.steps;
            }
        }

        /// <summary>
        /// Old steps are released first so they stop listening to the IAccess. Scheme and path are
        /// only stored here; the steps are rebuilt when a listener of onProgressChanged, or any
        /// later caller, reads Steps.
        /// </summary>
        public void Initialize(IProgressScheme scheme, IProgressPath path)
        {
            if (this.steps != null)
            {
                foreach (var step in this.steps)
                    (step as StepImplementation).Release();
            }

            this.steps = null;
            this.currentStep = null;
            this.completedUids.Clear();

            Path = path;

            Scheme = scheme;

            if (this.onProgressChanged != null)
                this.onProgressChanged.Invoke();
        }

        /// <summary>
        /// The selected step becomes the target against which later performed activities are
        /// checked.
        /// </summary>
        public void OnSelectedStep(IStep step)
        {
            Log.Message("ProgressManager.OnSelectedStep (" + step.Scheme.Title + ")");

            this.currentStep = step;

            this.onSelectedStep.Invoke(step);
        }

        /// <summary>
        /// The four handlers stay attached until the activity raises its exit event, at which point
        /// OnExitActivity removes them.
        /// </summary>
        public void OnSelectedActivity(IActivity activity)
        {
            Log.Message("ProgressManager.OnSelectedActivity (" + activity.Title + ")");

            activity.OnEnterActivity += this.OnEnterActivity;
            activity.OnWillPerformActivity += this.OnWillPerformActivity;
            activity.OnDidPerformActivity += this.OnDidPerformActivity;
            activity.OnExitActivity += this.OnExitActivity;

            this.onSelectedActivity.Invoke(activity);
        }

        /// <summary>
        /// The path ignores an activity it already holds for this uid, but the completion check
        /// still runs. For example, with a required count of 3 and two saved activities, a third
        /// distinct activity makes the step complete, and OnCompletedStep fires once.
        /// </summary>
        public void OnCompletedActivityForStep(IStep step, IActivity activity)
        {
            this.Path.CompletedActivityForUid(step.Uid, activity);

            if (step.IsComplete && !this.completedUids.Contains(step.Uid))
            {
                this.OnCompletedStep(step);
            }
        }

        /// <summary>
        /// Reached through a step's OnUnlockedStep after the lock listeners have been notified.
        /// </summary>
        void OnCompletedDependencyForStep(IStep step)
        {
            Log.Message("Unlocked step (" + step.Uid + ") " + step.Scheme.Title);

            if (step.IsComplete && !this.completedUids.Contains(step.Uid))
            {
                this.OnCompletedStep(step);
            }
        }

        /// <summary>
        /// Dependent steps subscribe to step.OnCompletedStep through their Dependencies setter, so
        /// invoking it here is what carries completion on to them.
        /// </summary>
        void OnCompletedStep(IStep step)
        {
            Log.Message("Completed step (" + step.Uid + ") " + step.Scheme.Title);

            this.completedUids.Add(step.Uid);

            if (step.OnCompletedStep != null)
                step.OnCompletedStep.Invoke(step);
        }

        void OnWillPerformActivity(IActivity activity)
        {
            Log.Message("ProgressManager.OnWillPerformActivity (" + activity.Title + ")");

        }

        void OnEnterActivity(IActivity activity)
        {
            Log.Message("ProgressManager.OnBeginActivity (" + activity.Title + ")");
        }

        void OnDidPerformActivity(IActivity activity)
        {
            Log.Message("ProgressManager.OnDidPerformActivity (" + activity.Title + ")");

            // Only a selected step that is not yet complete can gain activities, and the step's
            // scheme decides whether this activity and its result qualify.
            if (this.currentStep != null && !this.currentStep.IsComplete && 
                this.currentStep.Scheme.IsCompletingActivityResult(activity, activity.Result))
            {
                this.OnCompletedActivityForStep(this.currentStep, activity);
            }
        }

        void OnExitActivity(IActivity activity)
        {
            Log.Message("ProgressManager.OnFinishedActivity (" + activity.Title  + ")");

            activity.OnEnterActivity -= this.OnEnterActivity;
            activity.OnWillPerformActivity -= this.OnWillPerformActivity;
            activity.OnDidPerformActivity -= this.OnDidPerformActivity;
            activity.OnExitActivity -= this.OnExitActivity;

            this.onFinishedActivity.Invoke(activity);
        }

        /// <summary>
        /// Lazy iterator: each dependency uid is looked up when enumerated, and a uid missing from
        /// the scheme's steps throws KeyNotFoundException at that point.
        /// </summary>
        static IEnumerable<IStep> DependenciesForStep(IStep step, Dictionary<string, IStep> uidToStep)
        {
            foreach (var dependency in step.Scheme.Dependencies)
            {
                yield return uidToStep[dependency.Uid];
            }
        }

        public interface IAccess
        {
            System.Action OnAccessChanged { get; set; }
            bool AccessForStep(IStep step);
        }

        public interface IStep
        {
            IProgressSchemeStep Scheme { get; }
            IProgressPathStep State { get; }

            System.Action<IStep> OnCompletedActivityCountChanged { get; set; }
            System.Action<IStep> OnCompletedStep { get; set; }
            System.Action<IStep> OnCompletedDependencyForStep { get; set; }

            System.Action<IStep> OnAccessChangedForStep { get; set; }
            System.Action<IStep> OnLockChangedForStep { get; set; }

            string Uid { get; }
            bool Access { get; }
            bool Unlocked { get; }
            bool IsComplete { get; }

            IEnumerable<IStep> Dependencies { get; }
        }

        /// <summary>
        /// Live step that pairs a scheme step with its path state, forwards the state's count
        /// changes, caches its access flag and tracks whether its dependencies unlock it.
        /// </summary>
        class StepImplementation : IStep
        {
            IAccess accessManager;
            IEnumerable<IStep> dependencies;

            public StepImplementation(IProgressSchemeStep scheme, IProgressPathStep state, IAccess access)
            {
                this.Scheme = scheme;
                this.State = state;
                this.accessManager = access;

                // Re-raises the path step's count change with this IStep as the argument.
                this.State.OnCompletedActivityCountChanged += delegate
                {
                    if (this.OnCompletedActivityCountChanged != null)
                    {
                        OnCompletedActivityCountChanged(this);
                    }
                };

                // Access is computed once here and afterwards only by OnAccessChanged, which the
                // IAccess raises.
                this.Access = access.AccessForStep(this);
                access.OnAccessChanged += this.OnAccessChanged;
            }

            ~StepImplementation()
            {
                this.accessManager.OnAccessChanged -= this.OnAccessChanged;
            }

            /// <summary>
            /// Detaches from the access manager; Initialize calls this for every old step, and the
            /// finalizer does the same if the step is collected without it.
            /// </summary>
            public void Release()
            {
                this.accessManager.OnAccessChanged -= this.OnAccessChanged;
            }

            public IProgressSchemeStep Scheme { get; set; }
            public IProgressPathStep State { get; set; }

            public System.Action<IStep> OnCompletedActivityCountChanged { get; set; }
            public System.Action<IStep> OnCompletedStep { get; set; }
            public System.Action<IStep> OnCompletedDependencyForStep { get; set; }

            public System.Action<IStep> OnAccessChangedForStep { get; set; }
            public System.Action<IStep> OnLockChangedForStep { get; set; }
            public System.Action<IStep> OnUnlockedStep { get; set; }

            public string Uid { get { return this.Scheme.Uid; } }
            public bool Access { get; private set; }
            public bool Unlocked { get; private set; }
            public bool IsComplete { get { return this.State.CompletedActivityCount >= this.Scheme.RequiredActivityCount; } }

            /// <summary>
            /// Moves this step's OnCompletedDependency subscription from the old dependency steps
            /// to the new ones. The value is usually the lazy iterator from DependenciesForStep, so
            /// each enumeration repeats the lookups.
            /// </summary>
            public IEnumerable<IStep> Dependencies {
                get { return this.dependencies; }
                set 
                {
                    if (this.dependencies != null)
                    {
                        foreach (var step in this.dependencies)
                        {
                            step.OnCompletedStep -= this.OnCompletedDependency;
                        }
                    }

                    this.dependencies = value;

                    if (this.dependencies != null)
                    {
                        foreach (var step in this.dependencies)
                        {
                            step.OnCompletedStep += this.OnCompletedDependency;
                        }
                    }
                }
            }

            /// <summary>
            /// True if any dependency is incomplete or still locked; with no dependencies it is
            /// false, so such steps unlock.
            /// </summary>
            bool HasLockingDependencies
            {
                get
                {
                    foreach (var step in this.Dependencies)
                    {
                        if (!step.IsComplete || !step.Unlocked)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Steps are updated in scheme order, and a dependency not yet updated still reads
            /// Unlocked as false. For example, if B depends on a complete A but B is listed before
            /// A, B stays locked after this pass.
            /// </summary>
            public void UpdateUnlockStatus()
            {
                this.Unlocked = !this.HasLockingDependencies;
            }

            /// <summary>
            /// Runs each time one dependency completes. It returns early while any dependency is
            /// incomplete or locked. Otherwise it unlocks this step and raises OnUnlockedStep, but
            /// only on the change from locked to unlocked. For example, if C depends on A and B, A
            /// completing leaves C locked; B completing then unlocks C.
            /// </summary>
            void OnCompletedDependency(IStep step)
            {
                if (this.OnCompletedDependencyForStep != null)
                    this.OnCompletedDependencyForStep(this);

                foreach (var dependency in this.Dependencies)
                {
                    if (!dependency.IsComplete || !dependency.Unlocked)
                    {
                        return;
                    }
                }
                
                if (!this.Unlocked)
                {
                    this.Unlocked = true;
                    
                    if (this.OnUnlockedStep != null)
                        this.OnUnlockedStep (this);
                }
            }

            /// <summary>
            /// OnAccessChangedForStep fires only when the recomputed access differs from the cached
            /// value.
            /// </summary>
            void OnAccessChanged()
            {
                bool access = this.accessManager.AccessForStep(this);

                if (access != this.Access)
                {
                    this.Access = access;

                    if (this.OnAccessChangedForStep != null)
                        this.OnAccessChangedForStep(this);
                }
            }
        }
    }
}
