/*
 * A view whose two public methods wait delay seconds in a coroutine and then fire either
 * DelayedStart or DelayedDissapear.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Peldevio
{
	public class IntermediateView : View
	{
		public float delay;

		public UnityEvent DelayedStart;

		public UnityEvent DelayedDissapear;

		public void StartTransitionWithDelay()
		{
			// The coroutine is started by its string name, so renaming AnimatorDelayedStarter
			// breaks both callers.
			StartCoroutine("AnimatorDelayedStarter",DelayedStart);
		}

		public void StartFadeWithDelay()
		{
			StartCoroutine("AnimatorDelayedStarter", DelayedDissapear);
		}

		public IEnumerator AnimatorDelayedStarter(UnityEvent _event)
		{
			yield return new WaitForSeconds(delay);

			_event.Invoke();
		}
	}
}
