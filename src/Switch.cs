using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Drives an animated on/off switch through the Animator's SwitchOn bool and its Animate and
/// AnimateFast triggers, with isOn as the stored state. A click flips the state using the animated
/// transition, while SetSwitchState jumps using the fast one. Each enable sends the stored state to
/// the animator again. The CanvasGroup is zeroed on disable and set back to 1 on the first Update
/// after enable, so the switch stays hidden for that first frame.
/// </summary>
public class Switch : MonoBehaviour {

	public Animator animator;
	public CanvasGroup canvasGroup;
	public UnityEngine.UI.Button toggleButton;

	private AnimatorStateInfo animState;
	private bool showSwitch;

	private bool _interactable = true;
	public bool interactable{
		get{ 
			return _interactable;
		}
		set{ 
			_interactable = value;
			// Without a toggle button the stored value changes but has no effect on input.
			if (toggleButton != null) {
				toggleButton.interactable = _interactable;
			} else {
				Debug.LogWarning ("Toggle Button not set! Interactable value not effective.");
			}
		}
		
	}

    private bool isOn = true;

    public bool IsOn
    {
        get{ return isOn; }
        set
        {
            // While inactive only the stored value changes; OnEnable later sends it to the
            // animator.
            if(animator != null && gameObject.activeInHierarchy)
            {
                animator.SetBool("SwitchOn", value);
                animator.SetTrigger("Animate");
            }
            isOn = value;
        }
    }

    public void SwitchClicked()
    {
        IsOn = !IsOn;
    }
        
    public void SetSwitchState(bool state)
    {
        // Does nothing when the state already matches or there is no animator, so unlike IsOn it
        // never updates isOn without an animator.
        if (animator != null && state != isOn) {
            isOn = state;
            animator.SetBool ("SwitchOn", state);
            animator.SetTrigger ("AnimateFast");
        }
    }

    void OnEnable()
    {
        if (animator != null) {
            // because animators might not be loaded on awake
            animator.SetBool ("SwitchOn", isOn);
            animator.SetTrigger ("AnimateFast");
			showSwitch = true;
        }
    }

	void OnDisable()
	{
		if(canvasGroup != null)
		{
			canvasGroup.alpha = 0;
		}
	}

	void Update()
	{
		if (showSwitch && canvasGroup != null) {
			canvasGroup.alpha = 1;
			showSwitch = false;
		}
	}
}
