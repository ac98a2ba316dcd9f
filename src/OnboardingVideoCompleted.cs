/*
 * Records that onboarding is done by writing 1 under "SeenTheVideo" in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OnboardingVideoCompleted : MonoBehaviour {

    public void MarkOnboardingCompleted()
    {
        PlayerPrefs.SetInt("SeenTheVideo", 1);
    }
}
