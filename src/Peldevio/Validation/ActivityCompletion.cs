using Peldevio.Utility;
using Peldevio.Activity;

namespace Peldevio.Validation
{
	/// <summary>
	/// Abstract Unity behaviour whose subclasses define what CompleteActivity does with an
	/// activity.
	/// </summary>
	public abstract class ActivityCompletion : BasicBehaviour
	{
        public abstract void CompleteActivity(IActivity activity);
	}
}
