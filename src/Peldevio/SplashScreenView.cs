/*
 * Raises DoneLoading once, on the first frame after more than a second of accumulated frame time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Peldevio{
public class SplashScreenView : View {

    public UnityEngine.Events.UnityEvent DoneLoading;
    private float spoolingTime;
    private bool inTransition = false;
    
    private void Update()
    {
        spoolingTime += Time.deltaTime;

        // Load next
        if(spoolingTime > 1f && !inTransition){
            DoneLoading.Invoke();
            // Prevents the event firing again on every later frame.
            inTransition = true;
        }
    }
}
}
