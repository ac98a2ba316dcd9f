/*
 * Abstract piano key built on Selectable that turns pointer events into press and release events
 * and drives its own display layers. The isPressed flag pairs every press with exactly one
 * release, whether the key was clicked, or a press was dragged onto it or off it. Each transition
 * invokes the public UnityEvent first and then a virtual visual hook that subclasses extend. The
 * properties and Display methods let Keyboard colour the key, fill progress and play flashes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class KeyboardButton : Selectable, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	private FlashAnimator correct;

	[SerializeField]
	private FlashAnimator incorrect;

	[SerializeField]
	private FlashAnimator timing;

	public int id;

	[SerializeField]
	public Text label;

	[SerializeField]
	private Image colorFill;

	[SerializeField]
	private Image progressFill;

	[SerializeField]
	private Image progressTip;

	[SerializeField]
	private CanvasGroup color;

	[SerializeField]
	private CanvasGroup progress;

	[SerializeField]
	private CanvasGroup shadow;

	public UnityEvent onKeyPressed;

	public UnityEvent onKeyReleased;

	private bool isPressed;

	private bool isProgressEnabled;

	private float progressAmount;

	/// <summary>
	/// Setting the value redraws the progress bars at once.
	/// </summary>
	public float ProgressAmount
	{
		get
		{
			return progressAmount;
		}
		set
		{
			progressAmount = value;
			UpdateProgress(progressAmount);
		}
	}

	public virtual Color Color
	{
		get
		{
			return colorFill.color;
		}
		set
		{
			colorFill.color = value;
		}
	}

	public virtual float ColorIntensity
	{
		get
		{
			return color.alpha;
		}
		set
		{
			color.alpha = value;
		}
	}

	/// <summary>
	/// The setter colours the tip and the fill together. The getter reads the fill only.
	/// </summary>
	public virtual Color ProgressColor
	{
		get
		{
			return progressFill.color;
		}
		set
		{
			progressTip.color = value;
			progressFill.color = value;
		}
	}

	public virtual float ProgressColorIntensity
	{
		get
		{
			return progress.alpha;
		}
		set
		{
			progress.alpha = value;
		}
	}

	/// <summary>
	/// Fill height is (0.1 + 0.9 * amount) of the key height, so 0 still shows 10%, 0.5 shows 55%
	/// and 1 fills the key. The tip is moved to the top of the fill.
	/// </summary>
	protected virtual void UpdateProgress(float amount)
	{
		progressFill.rectTransform.sizeDelta = new Vector2(0, (.1f + .9f * amount) * GetComponent<RectTransform>().rect.height);
		progressTip.rectTransform.localPosition = new Vector2(0, (.1f + .9f * amount) * GetComponent<RectTransform>().rect.height);
		progressTip.rectTransform.sizeDelta = new Vector2(0, 0 * GetComponent<RectTransform>().rect.height);
	}

	protected virtual void OnKeyPressed()
	{
		shadow.alpha = 1.0f;
	}

	protected virtual void OnKeyReleased()
	{
		shadow.alpha = 0.0f;
	}

	public void DisplayCorrect()
	{
		correct.Flash();
	}

	public void DisplayIncorrect()
	{
		incorrect.Flash();
	}

	public void DisplayTiming()
	{
		timing.Flash();
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);

		// Only an active, interactable key pressed with the left button counts. isPressed blocks a
		// second press without a release.
		if(!isPressed && eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
		{
			isPressed = true;

			onKeyPressed.Invoke();
			OnKeyPressed();
		}
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);

		if(isPressed && eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
		{
			isPressed = false;
			
			onKeyReleased.Invoke();
			OnKeyReleased();
		}
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);

		// Entering counts as a press when a touch slides onto the key (touch ids are 0 or more) or
		// the left mouse button is held. This lets a drag play several keys.
		if(!isPressed && eventData.button == PointerEventData.InputButton.Left && (eventData.pointerId >= 0 || Input.GetMouseButton(0)) && IsActive() && IsInteractable())
		{
			isPressed = true;

			onKeyPressed.Invoke();
			OnKeyPressed();
		}
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData);
		
		// Leaving the key while pressed releases it, so a drag never leaves a key held.
		if(isPressed && eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
		{
			isPressed = false;

			onKeyReleased.Invoke();
			OnKeyReleased();
		}
	}
}
