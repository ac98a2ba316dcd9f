/*
 * Creates the Mixpanel configuration object from a prefab on Awake unless a Mixpanel component
 * already exists, and keeps it across scene loads so analytics start only once.
 */
using mixpanel;
using UnityEngine;

public class MixpanelInitializeBehaviour : MonoBehaviour
{
    public GameObject MixpanelConfigurationPrefab;

    void Awake()
    {
        if (MixpanelConfigurationPrefab == null)
        {
            Debug.LogError("Configuration error: Mixpanel not configured");
            return;
        }

        // The search stops each scene with this behaviour from adding a second copy.
        if (FindObjectOfType<Mixpanel>() == null)
        {
            Debug.Log("Adding Mixpanel");
            var mixpanelObject = Instantiate(MixpanelConfigurationPrefab);
            DontDestroyOnLoad(mixpanelObject);
        }
        else
        {
            Debug.Log("Mixpanel already added");
        }
    }
}
