/*
 * Recolours a Text, and optionally a Gradient2 effect, from the sibling Toggle's isOn state, using
 * the selected values when on and the normal values when off.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Toggle))]
public class ToggleHighlightText : MonoBehaviour
{
	public Text text;
	public UnityEngine.UI.Extensions.Gradient2 grad;
	public Color normal;
	public Color selected;
	public Color disabled;
	public Gradient normalGradient;
	public Gradient selectedGradient;
	public Gradient disabledGradient;

	private Toggle toggle;

	// Use this for initialization
	void Start()
	{
		toggle = GetComponent<Toggle>();
		UpdateImageWithState(toggle.isOn);
		toggle.onValueChanged.AddListener(UpdateImageWithState);
	}

	private void OnEnable()
	{
		// On the first enable, OnEnable runs before Start, so toggle is still null here and Start
		// applies the initial state instead.
		if (toggle != null)
		{
			ForceRefresh();
		}
	}

	public void ForceRefresh()
	{
		UpdateImageWithState(toggle == null ? false : toggle.isOn);
	}

	void UpdateImageWithState(bool isOn)
	{
		text.color = isOn ? selected : normal;
		if (grad != null)
		{
			grad.EffectGradient = isOn ? selectedGradient : normalGradient;
		}
	}
}
