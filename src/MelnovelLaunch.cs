/*
 * On Start, asks melnovelWelcome to show its welcome if it has not been seen.
 */
using UnityEngine;

public class MelnovelLaunch : MonoBehaviour
{
    public MelnovelWelcome melnovelWelcome;

    void Start()
    {
        melnovelWelcome.ShowMelnovelWelcomeIfNotSeen();
    }
}
