/*
 * Button component whose OnClick message handler has an empty body.
 */
using UnityEngine;


public class FBLogoutButton: MonoBehaviour
{
	void OnClick(){
	}
}
