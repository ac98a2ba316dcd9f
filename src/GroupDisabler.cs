/*
 * Sets interactable on every Selectable under this object, including one on the object itself.
 * ToggleChildren searches the hierarchy again on each call, so it covers children added since the
 * last call, while GetComponentsInChildren's default skips inactive ones.
 */
using UnityEngine.UI;
using UnityEngine;

public class GroupDisabler : MonoBehaviour {
    public bool _disabled;
    private bool _dirty;
    private int _recursiveCount;
    private Selectable[] _selectableChildren;

    void RecreateArray() {
        _selectableChildren = GetComponentsInChildren<Selectable>();
    }
        
    public void ToggleChildren(bool enable)
    {
        RecreateArray ();
        if (_selectableChildren != null ) {
            if (_selectableChildren.Length > 0 ) {
                for (int i = 0; i < _selectableChildren.Length; i++) {
                    if (_selectableChildren [i] != null) {
                        _selectableChildren [i].interactable = enable;
                    }
                }
            }
        }
    }
}
