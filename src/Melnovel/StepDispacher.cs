/*
 * Routes a progress step to one UnityEvent, chosen by the interface its Scheme implements, so
 * scene wiring decides which handler receives each kind of step.
 */
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility;
using UnityEngine;

namespace Melnovel
{
	public class StepDispacher : BasicBehaviour
	{
		public UnityEventWithProgressStep onCapoExerciseStep;
		public UnityEventWithProgressStep onChordBeatExerciseStep;
		public UnityEventWithProgressStep onCustomSongExerciseStep;
		public UnityEventWithProgressStep onFingerPickingExerciseStep;
		public UnityEventWithProgressStep onOneMinuteChangesExerciseStep;
		public UnityEventWithProgressStep onSongPlayExerciseStep;
		public UnityEventWithProgressStep onStrummingExerciseStep;
		public UnityEventWithProgressStep onVideoLessonExerciseStep;

		public void OnStep(ProgressManager.IStep step)
		{
			// The checks run in this order and the first match wins, so a scheme that implements
			// two of these interfaces goes only to the earlier event. A scheme matching none of
			// them throws IncompatibleStepException, which carries the scheme.
			if (step.Scheme is ICapoExerciseStep)
				onCapoExerciseStep.Invoke(step);
			else if (step.Scheme is IChordBeatExerciseStep)
				onChordBeatExerciseStep.Invoke(step);
			else if (step.Scheme is ICustomSongExerciseStep)
				onCustomSongExerciseStep.Invoke(step);
			else if (step.Scheme is IFingerPickingExerciseStep)
				onFingerPickingExerciseStep.Invoke(step);
			else if (step.Scheme is IOneMinuteChangesExerciseStep)
				onOneMinuteChangesExerciseStep.Invoke(step);
			else if (step.Scheme is ISongPlayExerciseStep)
				onSongPlayExerciseStep.Invoke(step);
			else if (step.Scheme is IStrummingExerciseStep)
				onStrummingExerciseStep.Invoke(step);
			else if (step.Scheme is IVideoLessonStep) 
				onVideoLessonExerciseStep.Invoke(step);
			else
				throw new IncompatibleStepException { step = step.Scheme };
		}
	}
}
