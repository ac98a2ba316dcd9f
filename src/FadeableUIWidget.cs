/*
 * Fades a CanvasGroup between zero and visibleAlpha over animationDuration seconds, or half that
 * for the Fast variants, while the Immediate variants set alpha at once. The hidden flag holds the
 * target state and flips as soon as a change is requested, and animationPlaying marks a running
 * fade coroutine. Every entry point first snaps an unfinished fade to its end, so only one
 * coroutine drives alpha. onAnimationFinished fires when a fade completes, when one is snapped, or
 * when an Immediate call changes state. With disableGameObjectWhenHidden set, reaching the hidden
 * state deactivates the GameObject, so the Show methods reactivate it first.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class FadeableUIWidget : MonoBehaviour, IAnimatedUIComponent
{
	private CanvasGroup cGroup;

	private bool animationPlaying;

	public bool hidden;

	public float animationDuration = 0.5f;

	public float visibleAlpha = 1f;

	public bool disableGameObjectWhenHidden = true;

	public OnAnimationFinised onAnimationFinished;

	private void Awake()
	{
		this.cGroup = base.GetComponent<CanvasGroup>();
	}

	private void OnDisable()
	{
		// Deactivation stops coroutines, so a fade cut short here is snapped to its target to keep
		// alpha and animationPlaying consistent.
		if (this.animationPlaying)
		{
			this.SnapToAnimationEnd();
		}
	}

	private void SnapToAnimationEnd()
	{
		base.StopAllCoroutines();
		float initialAlpha = this.visibleAlpha;
		float alphaDiff = -this.visibleAlpha;
		if (!this.hidden)
		{
			alphaDiff = this.visibleAlpha;
			initialAlpha = 0f;
		}
		// Resolves to 0 when hidden and to visibleAlpha when shown, the same end values that
		// Animate reaches.
		this.cGroup.alpha = initialAlpha + alphaDiff;
		this.animationPlaying = false;
		if (this.hidden && this.disableGameObjectWhenHidden)
		{
			base.gameObject.SetActive(false);
		}
		this.onAnimationFinished.Invoke(!this.hidden);
	}

	public bool IsHidden()
	{
		return this.hidden;
	}

	public void Toggle(bool show)
	{
		// Acts only when the requested state differs from the current one: true while hidden, or
		// false while visible.
		if (show == this.hidden)
		{
			if (show)
			{
				this.Show();
			}
			else
			{
				this.Hide();
			}
		}
	}

	public void ToggleHidden()
	{
		if (this.hidden)
		{
			this.Show();
		}
		else
		{
			this.Hide();
		}
	}

	public void ToggleHiddenFast()
	{
		if (this.hidden)
		{
			this.ShowFast();
		}
		else
		{
			this.HideFast();
		}
	}

	public void Hide()
	{
		if (!this.hidden)
		{
			if (this.animationPlaying)
			{
				this.SnapToAnimationEnd();
			}
			this.hidden = true;
			base.StartCoroutine(this.Animate(true, false));
		}
	}

	public void Show()
	{
		// Activated before the fade starts, since Unity cannot start a coroutine on an inactive
		// GameObject.
		base.gameObject.SetActive(true);
		if (this.hidden)
		{
			if (this.animationPlaying)
			{
				this.SnapToAnimationEnd();
			}
			this.hidden = false;
			base.StartCoroutine(this.Animate(false, false));
		}
	}

	public void HideFast()
	{
		if (!this.hidden)
		{
			if (this.animationPlaying)
			{
				this.SnapToAnimationEnd();
			}
			this.hidden = true;
			base.StartCoroutine(this.Animate(true, true));
		}
	}

	public void ShowFast()
	{
		base.gameObject.SetActive(true);
		if (this.hidden)
		{
			if (this.animationPlaying)
			{
				this.SnapToAnimationEnd();
			}
			this.hidden = false;
			base.StartCoroutine(this.Animate(false, true));
		}
	}

	public void HideImmediate()
	{
		if (!this.hidden)
		{
			if (this.animationPlaying)
			{
				this.SnapToAnimationEnd();
			}
			this.hidden = true;
			this.cGroup.alpha = 0f;
			this.animationPlaying = false;
			this.onAnimationFinished.Invoke(!this.hidden);
			if (this.disableGameObjectWhenHidden)
			{
				base.gameObject.SetActive(false);
			}
		}
	}

	public void ShowImmediate()
	{
		base.gameObject.SetActive(true);
		if (this.hidden)
		{
			if (this.animationPlaying)
			{
				this.SnapToAnimationEnd();
			}
			this.hidden = false;
			this.cGroup.alpha = this.visibleAlpha;
			this.animationPlaying = false;
			this.onAnimationFinished.Invoke(!this.hidden);
			if (this.disableGameObjectWhenHidden)
			{
				base.gameObject.SetActive(true);
			}
		}
	}

	private IEnumerator Animate(bool hide, bool fast)
	{
		this.animationPlaying = true;
		float initialAlpha = this.visibleAlpha;
		float alphaDiff = -this.visibleAlpha;
		float animDuration = this.animationDuration;
		if (fast)
		{
			animDuration /= 2f;
		}
		if (!hide)
		{
			alphaDiff = this.visibleAlpha;
			initialAlpha = 0f;
		}
		this.cGroup.alpha = initialAlpha;
		float elapsed = 0f;
		while (elapsed < animDuration)
		{
			// Linear ramp: with visibleAlpha 0.8, a hide over 0.5 seconds sits at 0.4 after 0.25
			// seconds.
			this.cGroup.alpha = initialAlpha + elapsed / animDuration * alphaDiff;
			elapsed += Time.deltaTime;
			yield return null;
		}
		// The loop exits before elapsed reaches the duration, so the exact end alpha is set here.
		this.cGroup.alpha = initialAlpha + alphaDiff;
		this.animationPlaying = false;
		this.onAnimationFinished.Invoke(!this.hidden);
		if (hide && this.disableGameObjectWhenHidden)
		{
			base.gameObject.SetActive(false);
		}
		yield break;
	}
}
