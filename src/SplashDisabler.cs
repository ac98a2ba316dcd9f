/*
 * Closes the splash view right away each time this object is enabled, if the launch scene in the
 * config matches disableInSceneNro.
 */
using UnityEngine;

public class SplashDisabler : MonoBehaviour
{
    public Peldevio.PresentNavigationController navController;
    public Peldevio.View splash;
    public int disableInSceneNro;
    void OnEnable()
    {
		if (Modules.Config.AppConfig.LaunchOption.Scene == disableInSceneNro)
        {
            navController.DismissViewImmediate(splash);
        }
    }
}
