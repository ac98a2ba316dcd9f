/*
 * When the bar's animation ends, focuses the input field if the bar is shown and releases its
 * focus if it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchBar : MonoBehaviour {

    public InputField searchField;

    public void OnSearchBarAnimationFinished(bool hidden) {
        if (!hidden) {
            searchField.Select();
            searchField.ActivateInputField();
        } else {
            searchField.DeactivateInputField();
        }
    }
}
