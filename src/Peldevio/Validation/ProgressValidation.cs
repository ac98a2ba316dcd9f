using System.Collections.Generic;

using UnityEngine;

using Peldevio.Activity;

using Algorithm = Peldevio.Utility.Algorithm;
using Collections = Peldevio.Utility.Collections;

namespace Peldevio.Validation
{
    using static Peldevio.Utility.Extensions;
    using Peldevio.Utility.Collections;

	//Validates progress scheme integrity
	//
	//Checks:
	//- all step UIDs are unique
	//- there are no cyclic dependency relathionships
	//- progress path does not have any steps locked past what's expected from the scheme
	public class ProgressValidation : BasicObject
	{
		//Callback to complete an activity
		public System.Action<IActivity> CompleteActivity { get; set; }

		//Validate a scheme, asserts that the scheme is valid
		public void ValidateProgressScheme(IProgressScheme scheme)
		{
			Utility.Log.Message("Validating progress scheme...");
			
			Assert(scheme != null);

			//scheme is topologically sorted, so we don't need to create another list
			//we need to check that dependency steps precede the steps themselves
			var objectToIndex = new Dictionary<IProgressSchemeStep, int>();
			for (int i = 0; i < scheme.Steps.Count; ++i)
            {
				objectToIndex[scheme.Steps[i]] = i;
            }

			var stepUids = new HashSet<string>();
			foreach (var step in scheme.Steps)
			{
				//check UNIQUE step IDs
				Assert(!stepUids.Contains(step.Uid), "Duplicate step UID: " + step.Uid);
				stepUids.Add(step.Uid);

				//check whether dependency steps precede the step they depend on
                foreach (var dependency in step.Dependencies)
                {
					Assert(objectToIndex[dependency] < objectToIndex[step], "Step " + step.Uid + " precedes it's dependency " + dependency.Uid);

					//ensure acyclicity
					Algorithm.DepthFirstSearch(dependency, visited => {
						Assert(visited != step, "Cyclic dependency detected on step " + step);
						return true;
					}, visited => visited.Dependencies);
				}
			}
	
			Utility.Log.Message("...done validating progress scheme.");
		}

		//Validates progress path, raising exception if not valid
		public void ValidateProgressPath(IProgressScheme scheme, IProgressPath path)
		{
			Assert(IsValidProgressPath(scheme, path), "Invalid progress path");
		}

		//Checks whether progress path is valid by ensuring that all remaining unlocked steps are those that can be played
		public static bool IsValidProgressPath(IProgressScheme scheme, IProgressPath path)
		{
			Utility.Log.Message("Validating progress path...");
			
			var lockedUids = new HashSet<string>();
			var unlockedUids = new HashSet<string>();

            //check that there's no activity being performed on a step that's locked in the present
            foreach (var step in scheme.Steps)
            {
				var progress = path.StepForUid(step.Uid);
                if (progress.CompletedActivityCount > 0 && IsLocked(step, path, lockedUids, unlockedUids)) {
					return false;
                }
			}

			Utility.Log.Message("...done validating progress path.");
			
			return true;
		}
		
		//Recursive helper method for determining whether a step is locked, will record all locked steps in "lockedUids" and all unlocked steps in "unlockedUids"
		static bool IsLocked(IProgressSchemeStep step, IProgressPath path, HashSet<string> lockedUids, HashSet<string> unlockedUids)
		{
            if (lockedUids.Contains(step.Uid))
            {
				return true;
            }

            if (unlockedUids.Contains(step.Uid))
            {
				return false;
            }
			
			foreach (var dependency in step.Dependencies)
            {
                if (lockedUids.Contains(dependency.Uid))
                {
					return true;
                }
                if (unlockedUids.Contains(dependency.Uid) && path.StepForUid(dependency.Uid).CompletedActivityCount >= dependency.RequiredActivityCount)
                {
					continue;
                }
				
				//check whether step is fully completed
                if (path.StepForUid(dependency.Uid).CompletedActivityCount < dependency.RequiredActivityCount || IsLocked(dependency, path, lockedUids, unlockedUids))
                {
					lockedUids.Add(step.Uid);
					return true;
                }
			}

			unlockedUids.Add(step.Uid);
			return false;
		}

		//Perform integrity testing
		//Assert that unlocking occurs as intended
		public void TestProgressManager(IProgressScheme scheme, IProgressPath path, IActivityPool activityPool)
		{
            Utility.Log.Message("Testing progress manager...");
			
			var manager = new GameObject("ProgressManager").AddComponent<ProgressManager>();
			manager.Access = new ProgressAccess();
			manager.Initialize(scheme, path);

			ValidateStepUnlockingConsistency(manager, activityPool);

			//be sure to destroy the object when we're done, shouldn't be any reference anyway
			Object.Destroy(manager.gameObject);
			
			Utility.Log.Message("...done testing progress manager.");
		}
		
		public void ValidateStepUnlockingConsistency(ProgressManager manager, IActivityPool activityPool)
		{
			var seed = JsonUtility.ToJson(Random.state);
			Utility.Log.Message("Validating unlocking with seed: " + seed + "...");

			var unlockedSteps = new List<ProgressManager.IStep>();
			var lockedSteps = new List<ProgressManager.IStep>();
			var completedSteps = new List<ProgressManager.IStep>();
			foreach (var step in manager.Steps)
			{
				Utility.Log.Message("Processing step " + step.Scheme.Title);
				
                if (step.Unlocked && step.IsComplete)
				{
					completedSteps.Add(step);
				}
                else if (step.Unlocked)
                {
					unlockedSteps.Add(step);
                }
                else
                {
					lockedSteps.Add(step);
                }
			}

			//bind to changes
			foreach (var step in manager.Steps)
			{
				step.OnCompletedStep += s => {
					Assert(unlockedSteps.Contains(s), "Internal failure while unlocking step " + s.Uid);
					completedSteps.Add(s);
					unlockedSteps.Remove(s);
				};
				step.OnLockChangedForStep += s => {
                    if (s.Unlocked)
                    {
						Assert(lockedSteps.Contains(s), "Internal failure while unlocking step " + s.Uid);
						unlockedSteps.Add(s);
						lockedSteps.Remove(s);
					}
				};
			}

			//traverse through locked steps until all that remain are completed
			while (!lockedSteps.IsEmpty())
			{
				Assert(!unlockedSteps.IsEmpty(), "Unlockable steps detected " + Utility.Extensions.Join(", ", lockedSteps, s => s.Uid));

				//pick a step at random
				var selectedStep = unlockedSteps[UnityEngine.Random.Range(0, unlockedSteps.Count)];
				CompleteStep(selectedStep, manager, activityPool);
				Assert(selectedStep.IsComplete, "Unable to complete step " + selectedStep.Uid);
				Assert(!lockedSteps.Contains(selectedStep), "Internal failure while unlocking step " + selectedStep.Uid);
			}
			
			Utility.Log.Message("...done validating unlocking");
		}

		void CompleteStep(ProgressManager.IStep step, ProgressManager manager, IActivityPool activityPool)
		{
			Utility.Log.Message("Completing step " + step.Scheme.Title + "...");

			foreach (var activity in activityPool.ActivitiesForStep(step.Scheme))
			{
				if (step.State.CompletedActivityCount >= step.Scheme.RequiredActivityCount)
                {
					break;
                }

				activity.IsActive = true;
				activity.Perform();

				CompleteActivity(activity);
				activity.Complete();
				manager.OnCompletedActivityForStep(step, activity);
				activity.IsActive = false;
			}
			
			Utility.Log.Message("...done completing step " + step.Scheme.Title);
		}
		
        #region Nested Types

		static void Assert(bool condition, string message = null)
		{
            if (!condition)
            {
				throw new System.Exception(message);
            }
		}

		//Deterministic, non-persistent access implementation
		class ProgressAccess : ProgressManager.IAccess
		{
			public System.Action OnAccessChanged { get; set; }

            public bool AccessForStep(ProgressManager.IStep step)
            {
				return true;
            }
		}
	#endregion
	}
}
