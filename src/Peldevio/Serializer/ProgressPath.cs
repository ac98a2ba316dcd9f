/*
 * In-memory progress path that maps each step uid to the activities completed for it, creating
 * empty entries on demand. Recording an activity raises the path-level count event and then the
 * step's own count event. The Steps getter returns a new list each time, and the setter replaces
 * all entries.
 */
using System;
using System.Collections.Generic;
using Peldevio.Activity;

namespace Peldevio.Serializer
{
    public class ProgressPath : IProgressPath
    {
        Dictionary<string, Step> uidToStep = new Dictionary<string, Step>();

        public Action<IProgressPathStep> OnCompletedActivityCountChanged { get; set; }
        public Action<IProgressPathStep> OnCompletedStep { get; set; }

        public IList<IProgressPathStep> Steps
        {
            get
            {
                return new List<IProgressPathStep>(StepEnumerable(this.uidToStep.Values));
            }

            set
            {
                this.uidToStep.Clear();

                foreach (var step in value)
                {
                    // A later entry with the same uid replaces an earlier one, and the step object
                    // itself is stored rather than copied.
                    this.uidToStep[step.Uid] = step as Step;
                }
            }
        }

        /// <summary>
        /// Never returns a missing entry: an unknown uid gets a new Step with no completed
        /// activities, which is stored and returned.
        /// </summary>
        public IProgressPathStep StepForUid(string uid)
        {
            if (!this.uidToStep.ContainsKey(uid))
            {
                this.uidToStep[uid] = new Step { Uid = uid, CompletedActivities = new List<IActivity>() };
            }

            return this.uidToStep[uid];
        }

        public void CompletedActivityForUid(string uid, IActivity activity)
        {          
            Step step = this.StepForUid(uid) as Step;

            // A duplicate activity is ignored by Step, but both count events below still fire even
            // though the count did not change.
            step.CompletedActivity(activity);

            if (this.OnCompletedActivityCountChanged != null)
            {
                this.OnCompletedActivityCountChanged(step);
            }

            if (step.OnCompletedActivityCountChanged != null)
            {
                step.OnCompletedActivityCountChanged(step);
            }
        }

        /// <summary>
        /// Yields each stored Step typed as IProgressPathStep so the getter can build its list.
        /// </summary>
        static IEnumerable<IProgressPathStep> StepEnumerable(IEnumerable<Step> steps)
        {
            foreach (IProgressPathStep step in steps)
            {
                yield return step;
            }
        }

        public class Step : IProgressPathStep
        {
            List<IActivity> activities = new List<IActivity>();
           
            public string Uid { get; internal set; }
            public int CompletedActivityCount { get { return this.activities.Count; } }
            /// <summary>
            /// The getter wraps the live list as read-only, so a returned view reflects later
            /// additions; the setter copies the given list.
            /// </summary>
            public IList<IActivity> CompletedActivities { get { return this.activities.AsReadOnly(); } set {
                    this.activities = new List<IActivity>(value);
                }
            }

            public Action<IProgressPathStep> OnCompletedActivityCountChanged { get; set; }

            internal void CompletedActivity(IActivity activity)
            {
                // Duplicates are detected with List.Contains, which uses the activity's equality.
                if (!this.activities.Contains(activity))
                {
                    this.activities.Add(activity);
                }
            }
        }
    }
}
