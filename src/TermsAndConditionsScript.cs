/*
 * Defines Start, OnClick and Update, all with empty bodies.
 */
using UnityEngine;

public class TermsAndConditionsScript : MonoBehaviour
{
	void Start ()
    {
	}
	
	void OnClick()
    {
    }

	void Update ()
    {
	}
}
