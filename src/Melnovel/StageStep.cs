/*
 * A grouping step that no activity result can complete; its check always returns false.
 */
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class StageStep : BasicStep, IStageStep
    {
        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return false;
        }
    }
}
