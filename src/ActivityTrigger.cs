/*
 * Raises onTrigger once the component stays enabled for requiredActivityTime seconds; disabling
 * cancels it, so re-enabling restarts the countdown.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActivityTrigger : MonoBehaviour
{
    [SerializeField]
    private float requiredActivityTime;

    public UnityEvent onTrigger;

    private void OnEnable()
    {
        // The string must match the Trigger method name.
        Invoke("Trigger", requiredActivityTime);
    }

    private void OnDisable()
    {
        CancelInvoke();
    }

    private void Trigger()
    {
        onTrigger.Invoke();
    }
}
