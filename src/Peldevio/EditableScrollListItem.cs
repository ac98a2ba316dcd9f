using System;
using UnityEngine;

namespace Peldevio {

    /// <summary>
    /// A uniform row with an editing mode. Editing shows or hides the serialized editingContainer
    /// and reads back its active state. SetEditing is a method form of that setter, and OnEdit
    /// forwards to OnEditAction when one is set.
    /// </summary>
    public class EditableScrollListItem : UniformScrollListItem {

        public Action<EditableScrollListItem> OnEditAction { get; set; }

        public bool Editing {
            get { return editingContainer.activeSelf; }
            set {
                editingContainer.SetActive(value);
            }
        }

        public void SetEditing(bool editing) {
            Editing = editing;
        }

        public void OnEdit() {
            if (OnEditAction != null) {
                OnEditAction(this);
            }
        }

        [SerializeField]
        private GameObject editingContainer = null;

    }

}
