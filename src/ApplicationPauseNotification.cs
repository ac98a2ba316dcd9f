/*
 * Exposes the base behaviour's foreground and background hooks as inspector events, running the
 * base handler before invoking each event.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;

public class ApplicationPauseNotification : Peldevio.BasicBehaviour
{
    public UnityEvent onEnterForeground;
    public UnityEvent onEnterBackground;

    protected override void OnEnterForeground ()
    {
        base.OnEnterForeground ();
        onEnterForeground.Invoke ();
    }

    protected override void OnEnterBackground ()
    {
        base.OnEnterBackground ();
        onEnterBackground.Invoke ();
    }    
}
