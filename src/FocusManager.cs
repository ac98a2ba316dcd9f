/*
 * Restores UI focus when the watched GameObject changes. GameObjectChanged walks
 * m_focusPriorityList from its last entry to its first. It stops at the first entry whose
 * ParentItem or LogicalSibling transforms contain the object. Otherwise it selects the first
 * Selectable under the first active ParentItem it reaches. Entries nearer the end of the list take
 * priority.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FocusManager : MonoBehaviour 
{
    [System.Serializable]
    public class FocusItem
    {
        public Transform ParentItem;
        public List<Transform> LogicalSibling;
        public int newIndex;

        /// <summary>
        /// True when compareTo is any of the logical siblings or lies anywhere beneath one, since
        /// Unity's IsChildOf also matches the transform itself.
        /// </summary>
        public bool IsSiblingChild(Transform compareTo)
        {
            return LogicalSibling.Find(p => compareTo.IsChildOf(p)) != null;
        }
    }

    public List<FocusItem> m_focusPriorityList;

    private void Start()
    {
               
    }

    /// <summary>
    /// For a list [A, B, C] with go under B, C is checked first. If C is active and has a
    /// Selectable, focus moves to C; otherwise the loop reaches B and stops. A null go never stops
    /// early.
    /// </summary>
    public void GameObjectChanged(GameObject go)
    {
        for (int i = 0; i < m_focusPriorityList.Count; ++i)
        {
            int index = m_focusPriorityList.Count - 1 - i;

            if (go != null && (go.transform.IsChildOf(m_focusPriorityList[index].ParentItem) || m_focusPriorityList[index].IsSiblingChild( go.transform)))
                break;

            if (m_focusPriorityList[index].ParentItem.gameObject.activeInHierarchy)
            {
                Selectable nextSelectable = m_focusPriorityList[index].ParentItem.GetComponentInChildren<Selectable>();
                if (nextSelectable != null)
                {
                    EventSystem.current.SetSelectedGameObject(nextSelectable.gameObject);
                    break;
                }
            }
        }
    }
}
