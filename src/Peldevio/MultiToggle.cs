/*
 * Makes the child Toggles act as one exclusive selector backed by an integer index. Start puts all
 * toggles in a single ToggleGroup that cannot switch off. OnEnable pushes the stored index to the
 * toggles and listens for user changes, which flow back through SelectedIndex and raise
 * onSelected. Toggles are re-read from the children on every access, so their child order defines
 * the index.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;

namespace Peldevio {
  public class MultiToggle : BasicBehaviour {
    [SerializeField]
    private int selectedIndex;

    public UnityEventWithInt onSelected;

    public int SelectedIndex {
      get { return this.selectedIndex; }
      set {
        // Setting the same index does nothing. While the object is inactive the toggles are not
        // touched here, because OnEnable applies the index later, but onSelected fires either way.
        if (value != this.selectedIndex) {
          this.selectedIndex = value;
          if (this.gameObject.activeInHierarchy) {
            this.SetCurrentToggle(this.selectedIndex);
          }
          this.onSelected.Invoke(this.selectedIndex);
        }
      }
    }

    private IList<Toggle> Toggles {
        get {
            return this.GetComponentsInChildren<Toggle>();
        }
    }

    void SetCurrentToggle(int selectedIndex) {
      for (int i = 0; i < this.Toggles.Count; i++) {
        // An out-of-range index turns every toggle off.
        this.Toggles[i].Set(i == selectedIndex, false);
      }
    }

    void Start() {
      var toggleGroup = this.GetComponent<ToggleGroup>();
      if (toggleGroup == null) {
        toggleGroup = this.gameObject.AddComponent<ToggleGroup>();
      }
      if (toggleGroup.transform != this.transform) {
        toggleGroup.transform.SetParent(this.transform);
      }
      toggleGroup.allowSwitchOff = false;

      foreach(var t in this.Toggles) {
        t.group = toggleGroup;
      }
    }

    void OnEnable() {
      this.SetCurrentToggle(this.selectedIndex);
      foreach(var t in this.Toggles) {
        t.onValueChanged.AddListener(this.OnToggleValueChanged);
      }
    }

    void OnDisable() {
      foreach(var t in this.Toggles) {
        if (t != null) {
          t.onValueChanged.RemoveListener(this.OnToggleValueChanged);
        }
      }
    }

    void OnToggleValueChanged(bool isOn) {
      if (isOn) {
        // Example: with index 0 selected, the user turns on toggle 2, and this finds it on and
        // sets SelectedIndex to 2. Any off event from toggle 0 is ignored by the isOn check.
        for (int i = 0; i < this.Toggles.Count; i++) {
          if (i != this.selectedIndex && this.Toggles[i].isOn) {
            this.SelectedIndex = i;
            break;
          }
        }
      }
    }
  }
}
