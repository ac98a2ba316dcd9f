/*
 * Fills a card's artist label and builds two fitted text objects from the song name: one for the
 * text before the first newline and one for the text after it. Initialize must run before
 * UpdatePosition, because offsetOrigin is set there. UpdatePosition stacks the artist label above
 * the first song line and slides that line horizontally against the card's movement.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossMoveCarouselCardTextFieldController : MonoBehaviour {
	public string artistName;
	[Multiline]
	public string songName;
	public GameObject fittedTextPrefab;
	public Transform card;
	[SerializeField]
	private RectTransform artist;
	[SerializeField]
	private bool artistOnTop = true;

	private GameObject songTop;
	private RectTransform offsetOrigin;
	private GameObject songBottom;

	float yPosition = 75;
	private bool stabile;
	int frameHack;
	public void Initialize()
    {
		if (songTop != null)
        {
			Destroy(songTop);
        }
		if (songBottom != null)
        {
			Destroy(songBottom);
        }

		artist.GetComponent<Text>().text = artistName;
		songTop =  Instantiate(fittedTextPrefab, transform);
		offsetOrigin = songTop.GetComponent<RectTransform>();
		songTop.GetComponent<TextFieldFitter>().Initialize(songName.Split('\n')[0],1, GetComponent<RectTransform>());
		songBottom = Instantiate(fittedTextPrefab, transform);
		// Only the text between the first and second newline is used here; with no newline the
		// bottom line gets an empty string.
		songBottom.GetComponent<TextFieldFitter>().Initialize(songName.IndexOf('\n') >= 0 ? songName.Split('\n')[1] : string.Empty, 0, GetComponent<RectTransform>());
    }

	public void UpdatePosition(){
		artist.anchoredPosition = new Vector2(0, offsetOrigin.rect.height * offsetOrigin.localScale.y + yPosition);

		offsetOrigin.anchoredPosition = new Vector2(-2 * card.transform.localPosition.x, offsetOrigin.anchoredPosition.y);
	}
}
