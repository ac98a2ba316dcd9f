/*
 * Shows or hides a swipe hint from a stored flag: 0 means not yet seen, 1 means shown and 2 means
 * dismissed. The first enable hides the hint and stores 1, so the hint appears from the second
 * enable onward until DismissInstructor stores 2.
 */
using UnityEngine;

public class SwipeInstructor : MonoBehaviour 
{
    private string swipeInstructorKey = "seen_swipe_instructor";

    void OnEnable () 
    {
        if(PlayerPrefs.GetInt(swipeInstructorKey, 0) == 0)
        {
            gameObject.SetActive(false);
            PlayerPrefs.SetInt(swipeInstructorKey, 1);
        } 
        else if (PlayerPrefs.GetInt(swipeInstructorKey, 0) != 1)
        {
            gameObject.SetActive(false);
        }
    }

    // dismiss instructor, and set flag for never showing
    public void DismissInstructor()
    {
        PlayerPrefs.SetInt(swipeInstructorKey, 2);
        gameObject.SetActive(false);
    }

    public void ResetSeen()
    {
        // Back at 0, the next enable hides the hint once more before it shows again.
        PlayerPrefs.SetInt(swipeInstructorKey, 0);
    }
}
