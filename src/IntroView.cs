/*
 * View whose ContentAlpha property reads and writes a serialized canvas group's alpha, which
 * IntroModel tweens to fade the content in.
 */
using UnityEngine;
using UnityEngine.UI;
using Peldevio;

public class IntroView : Peldevio.View
{
    public float ContentAlpha
	{
		get
		{
            return contentCanvasGroup.alpha;
		}
		set
		{
			contentCanvasGroup.alpha = value;
		}
	}

	[SerializeField]
	private CanvasGroup contentCanvasGroup;
}
