/*
 * When the state is entered or exited, passes the configured event name to UsageEventDispatcher
 * after `delay` seconds; a null or empty name schedules nothing. Invoke looks the targets up by
 * method-name string, so renaming TriggerEnter or TriggerExit silently stops the events.
 */
namespace Peldevio.Usage
{
    /// <summary>
    /// Dispatches the begin and end events of usage definitions.
    /// </summary>
    public class UsageEventTrigger : StateBehaviour
    {
        public string enter;
        public string exit;

        public float delay = 0.5f;

        public override void Enter()
        {
            if (enter != null && enter.Length > 0)
            {
                Invoke("TriggerEnter", delay);
            }
        }

        public override void Exit()
        {
            if (exit != null && exit.Length > 0)
            {
                Invoke("TriggerExit", delay);
            }
        }

        void TriggerEnter()
        {
            UsageEventDispatcher.TriggerUsageEvent(enter);
        }

        void TriggerExit()
        {
            UsageEventDispatcher.TriggerUsageEvent(exit);
        }
    }
}
