/*
 * Activates loginPopup every time this component becomes enabled.
 */
using UnityEngine;

public class LoginScript : MonoBehaviour
{
    public GameObject loginPopup;

    public void OnEnable()
    {
        loginPopup.SetActive(true);
    }

    void Start ()
    {

	}

	void Update ()
    {
	
	}
}
