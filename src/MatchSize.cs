/*
 * Copies size and position from tagged child objects onto configured targets until every item is
 * matched. Each Update, while any SizeItem is unmatched, Resize scans the DynamicTag children. It
 * pairs each with the first unmatched item whose ReferenceObjectTag equals its tag and applies the
 * chosen width, height, x and y. Once all items are matched, the component disables itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MatchSize : MonoBehaviour
{
    [Serializable]
    public class SizeItem
    {
        public bool MatchWidth;
        public bool MatchHeight;
        public bool MatchX;
        public bool MatchY;
        public GameObject ObjectToMatch;
        public string ReferenceObjectTag;
        public float Padding;

        public bool MatchFound;
    }

    [SerializeField]
    public List<SizeItem> m_matchableItems;

    void Resize()
    {
        var dynTags = transform.GetComponentsInChildren<DynamicTag>();

        for (int i = 0; i < dynTags.Length; i++)
        {
            // Items matched earlier in the same pass are excluded, so two children with one tag
            // fill two items in list order.
            var sizeItem = m_matchableItems.Find(p => (!p.MatchFound && p.ReferenceObjectTag == dynTags[i].Tag()));

            if (sizeItem == null)
            {
                continue;
            }

            var currTrans = sizeItem.ObjectToMatch.GetComponent<RectTransform>();
            var othTrans = dynTags[i].GetComponent<RectTransform>();

            // A reference with zero width and height is skipped, leaving the item unmatched so it
            // is retried next frame.
            if (othTrans.rect.width == 0 && othTrans.rect.height == 0)
            {
                continue;
            }

            Debug.Log("Before " + currTrans.sizeDelta);

            // Matched dimensions come from the reference's sizeDelta, and the others keep the
            // target's current rect size.
            var size = new Vector2(
                sizeItem.MatchWidth ? othTrans.sizeDelta.x : currTrans.rect.width, 
                sizeItem.MatchHeight ? othTrans.sizeDelta.y : currTrans.rect.height);

            Debug.Log("curr: " + currTrans.rect + " oth: " + othTrans.name + " size: " + othTrans.rect);
			currTrans.sizeDelta = size;
			currTrans.position = new Vector2(
				sizeItem.MatchX ? othTrans.position.x : currTrans.position.x,
				sizeItem.MatchY ? othTrans.position.y : currTrans.position.y);

            Debug.Log("After " + currTrans.sizeDelta);
            sizeItem.MatchFound = true;
        }
    }

    private void Update()
    {
        if (m_matchableItems.Find(p => !p.MatchFound) != null)
        {
            Resize();
        }
        else
        {
            enabled = false;
        }
    }
}
