/*
 * Shows a lyric line as two stacked copies of the same text, with the progress copy revealed
 * through a mask that widens as Progress grows. Both copies are sized to this object's rect, and
 * their colours come from the current skin each time the object is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLyrics : MonoBehaviour
{

  [SerializeField]
  private TextMeshProUGUI normalText;

  [SerializeField]
  private TextMeshProUGUI progressText;

  [SerializeField]
  private RectTransform mask;

  private float progress;

  private float width;
  private float height;

  private void Awake()
  {
    height = GetComponent<RectTransform>().rect.height;
  }

  private void Start()
  {
    width = GetComponent<RectTransform>().rect.width;

    normalText.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    progressText.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
  }

  private void OnEnable()
  {
    progressText.color = SkinManager.Instance.currentSkin.lyricsFillColor;
    normalText.color = SkinManager.Instance.currentSkin.lyricsUnfilledColor;
  }

  public float Progress
  {
    get
    {
      return progress;
    }
    set
    {
      progress = value;
      Vector2 size = progressText.GetComponent<RectTransform>().rect.size;
      // The mask width is progress times the text width: a progress of 0.5 on text 400 units wide
      // gives 200.
      mask.sizeDelta = new Vector2(progress * size.x, size.y);
    }
  }

  public string Text
  {
    get
    {
      return normalText.text;
    }
    set
    {
      normalText.text = value;
      progressText.text = value;
    }
  }

}
