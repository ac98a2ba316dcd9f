/*
 * Builds one UI Image per sprite as children of this object and reveals or hides them one after
 * another. Each icon's alpha and scale rise together from 0 to 1 on a fade-in, or fall from 1 to 0
 * on a fade-out. Each Fade coroutine starts the next one when it finishes, moving forward through
 * the list to fade in and backward to fade out. The shared index remembers where the chain
 * stopped. The ready flag stays false during a chain, which blocks Hide and FadeInAnimation from
 * starting a second one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IconManager : MonoBehaviour {
	public     Sprite[]                 debugIconArray;
	/// <summary>
	/// visible is true after a full fade-in and false after a full fade-out; ready is false while a
	/// chain runs.
	/// </summary>
	public bool                         visible               =        false;
	public bool                         ready                 =         true;

	private    List<GameObject>         iconList              = new List<GameObject>();
	private    string                   gameObjectName        =     "Icon";
	private const float                 MaxAlpha              =    1f;
	private const float                 MinAlpha              =    0f;
	private     bool                    isCoroutineRunning    =  false;
	private     int                     index                 =      0;

	[SerializeField]
	[Range(0.0f, 1.0f)]
	private     float                 fadeInDuration        =  0.1f; 

	public enum fadeDirection
	{
		fadeIn,
		fadeOut
	};

	void Start  ()
	{

	}

	/// <summary>
	/// Destroys the previous icons, creates transparent new ones, resets index to 0, and starts a
	/// fade-in with a step of 0.5.
	/// </summary>
	public void Init(Sprite[] icons)
	{
		StopAllCoroutines();
		foreach (GameObject go in iconList)
		{
			Destroy(go);
		}

		iconList = new List<GameObject>();
		index = 0;
		ready = true;
		visible = false;

		foreach (Sprite sp in icons)
		{
			GameObject result       = new GameObject(gameObjectName);
			result.transform.SetParent(this.transform);
			result.AddComponent<Image>();

			Image image             = result.GetComponent<Image>();
			image.sprite            = sp;
			image.preserveAspect    = true;

			Color color             = image.color;
			color.a                 = MinAlpha;
			image.color             = color;

			iconList.Add(result);
		}

		FadeInAnimation(0.5f);
	}

	public void Hide(float time)
	{
		if (visible && ready && iconList != null)
		{
			fadeInDuration = time;
			IEnumerator fade = Fade(index, fadeDirection.fadeOut);
			StartCoroutine(fade);
		}
	}

	public void FadeInAnimation(float time)
	{
		fadeInDuration = time;

		if (!ready || iconList == null || iconList.Count == 0)
			return;

		// Acts as a toggle: already-visible icons are faded out instead of in.
		if (visible)
		{
			IEnumerator fade = Fade(index, fadeDirection.fadeOut);
			StartCoroutine(fade);
		}
		else 
		{
			IEnumerator fade = Fade(index, fadeDirection.fadeIn);
			StartCoroutine(fade);
		}
	}

	/// <summary>
	/// Fades the alpha value of an icon.
	/// </summary>
	/// <param name="i">The index of the icon.</param>
	/// <param name="dir">The direction that the is being transformed.</param>
	private IEnumerator Fade(int i, fadeDirection dir)
	{
		// Set when each link in the chain starts, and set back only by the last link.
		ready = false;

		switch (dir)
		{
			case fadeDirection.fadeIn :
			{
				float alpha = MinAlpha;

				// fade the color slightly and displace it
				while (alpha <= MaxAlpha)
				{
					var tempColor                                     =    iconList[i].GetComponent<Image>().color;
					tempColor.a                                       =                            alpha;
					iconList[i].GetComponent<Image>().color           =                        tempColor;
					// Scale follows alpha, so each icon grows from nothing as it appears.
					iconList[i].GetComponent<RectTransform>().localScale = new Vector3(alpha, alpha, alpha);
					yield return null;
					alpha                                            +=              fadeInDuration > 0f ? fadeInDuration : MaxAlpha;
				}
				var endColor = iconList[i].GetComponent<Image>().color;
				endColor.a = MaxAlpha;
				iconList[i].GetComponent<Image>().color = endColor;
				iconList[i].GetComponent<RectTransform>().localScale = new Vector3(MaxAlpha, MaxAlpha, MaxAlpha);

				// After the last icon, index stays at Count minus 1, which is where the next
				// fade-out begins.
				if (index < iconList.Count - 1)
				{
					index++;
					StopCoroutine("Temp");
					IEnumerator fade                                  =     Fade(index, fadeDirection.fadeIn);
					StartCoroutine(fade);
				}
				else
				{
					ready                                             =                         true;
					visible                                           =                         true;
				}
				break;
			}

			case fadeDirection.fadeOut :
			{
				float alpha                                           =  MaxAlpha;
				
				// fade down the icon
				while(alpha >= MinAlpha)
				{
					var tempColor                                     =    iconList[i].GetComponent<Image>().color;
					tempColor.a                                       =                            alpha;
					iconList[i].GetComponent<Image>().color           =                        tempColor;
                    iconList[i].GetComponent<RectTransform>().localScale =      new Vector3(alpha, alpha, alpha);
					yield return null;
					alpha                                            -=              fadeInDuration > 0f ? fadeInDuration : MaxAlpha;
				}
				var endColor = iconList[i].GetComponent<Image>().color;
				endColor.a = MinAlpha;
				iconList[i].GetComponent<Image>().color = endColor;
				iconList[i].GetComponent<RectTransform>().localScale = new Vector3(MinAlpha, MinAlpha, MinAlpha);
				
				// Works back down to index 0, which is where the next fade-in starts again.
				if (index > 0)
				{
					index--;
					StopCoroutine("Temp");
					IEnumerator fade                                  =     Fade(index, fadeDirection.fadeOut);
					StartCoroutine(fade);
				}

				else
				{
					ready                                             =                         true;
					visible                                           =                        false;
				}
				break;
			}	
		}
	}
}
