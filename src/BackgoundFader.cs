/*
 * Every frame, assigns the two main textures and the two colour-ramp textures to the Image
 * material's _MainTex1, _MainTex2, _ColorRamp1 and _ColorRamp2 properties, so inspector changes
 * show at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgoundFader : MonoBehaviour {

	public Texture texture1;
	public Texture texture2;

	public Texture RampTexture1;
	public Texture RampTexture2;

	public Image rend;
	
	// Update is called once per frame
	void Update ()
	{
		rend.material.SetTexture("_MainTex1", texture1);
		rend.material.SetTexture("_MainTex2", texture2);

		rend.material.SetTexture("_ColorRamp1", RampTexture1);
		rend.material.SetTexture("_ColorRamp2", RampTexture2);
	}
}
