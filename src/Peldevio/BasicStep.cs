/*
 * Base class for a progress scheme step: it holds the step's uid, texts, required activity count,
 * requirements and dependency steps. Subclasses decide which activity results count toward
 * completing the step.
 */
using System.Collections.Generic;
using Peldevio.Activity;

namespace Peldevio
{
    public abstract class BasicStep : IProgressSchemeStep
    {
        IList<IProgressSchemeStep> dependencies;

        public IList<IProgressSchemeStep> Dependencies
        {
            get { return dependencies; }
            set
            {
                // The setter copies the given list into a read-only wrapper, so later changes to
                // the caller's list do not reach the step; a null value makes the List constructor
                // throw ArgumentNullException.
                this.dependencies = new List<IProgressSchemeStep>(value).AsReadOnly();
            }
        }

        public string Uid { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        /// <summary>
        /// ProgressManager treats a step as complete once its path's completed-activity count
        /// reaches this value; with 0 the step counts as complete before any activity.
        /// </summary>
        public int RequiredActivityCount { get; internal set; }
        public IList<string> Requirements { get; internal set; }

        public abstract bool IsCompletingActivityResult(IActivity activity, IActivityResult result);

        public override string ToString()
        {
            return string.Format("[{0}: Uid={1}, Title={2}, Description={3}, RequiredActivityCount={4}, Requirements={5}, Dependencies={6}]", GetType(), Uid, Title, Description, RequiredActivityCount, Requirements, Dependencies);
        }
    }
}
