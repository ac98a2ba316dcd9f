/*
 * Each frame, moves this rect opposite to the card's local x and y, at 0.4 times the card's
 * offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossMoveCarouselCardAlbumCover : MonoBehaviour {
	private float offSet = 0.4f;
	public Transform card;

	[SerializeField]
	private RectTransform rect;

	void Update()
    {
		rect.anchoredPosition = -offSet * card.localPosition;
    }
}
