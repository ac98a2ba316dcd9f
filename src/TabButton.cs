/*
 * Raises this tab's RectTransform by selectionYDiff when it becomes selected and lowers it by the
 * same amount when deselected; isSelected keeps repeated calls from shifting it twice.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class TabButton : MonoBehaviour {

    private bool isSelected = false;

	/// <summary>
	/// Changing this while the tab is selected means deselecting moves it by the new amount, not
	/// the one used to raise it.
	/// </summary>
	public float selectionYDiff = 20f;
    public void SetSelected(bool selected){
		RectTransform rect = GetComponent<RectTransform>();
        if (selected && !isSelected) {
			rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y + selectionYDiff);
            isSelected = true;
        }
        else if(!selected && isSelected) {
			rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y - selectionYDiff);
            isSelected = false;
        }
    }

    public bool IsSelected() {
        return isSelected;
    }
}
