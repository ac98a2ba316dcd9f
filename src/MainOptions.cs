/*
 * Sets a title text and slides the main options panel on or off screen through the animator's
 * OnScreen flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainOptions : MonoBehaviour {
	public Text titleText;
	public Animator animator;

	public void SetTitle( string title )
	{
		titleText.text = title;

	}
	public void ShowMainOptions()
	{		
		animator.SetBool("OnScreen",true);
	}

	public void HideMainOptions()
	{		
		animator.SetBool("OnScreen",false);
	}
}
