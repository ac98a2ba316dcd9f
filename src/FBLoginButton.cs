/*
 * Sets pollLogin when clicked; Start clears it, so it begins false.
 */
using UnityEngine;

using Facebook.Unity;
using Firebase.Auth;

public class FBLoginButton : MonoBehaviour
{
    public GameObject loginFrame;
    bool pollLogin = false;

	void Start ()
    {
		pollLogin = false;
	}

    void OnClick()
    {
        pollLogin = true;
    }

    // Update is called once per frame
    void Update ()
    {
	}
}
