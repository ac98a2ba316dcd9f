/*
 * String constants that identify two kinds of progress requirement.
 */
namespace Peldevio
{
    public class ProgressRequirement
    {
        public const string Premium = "mellevel.Premium";
        public const string Subscription = "mellevel.Subscription";
    }
}
