/*
 * Shows one chord symbol per button and hides the buttons it has no chord for. It marks one chord
 * as selected by enlarging and brightening its button while dimming all the others.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordChooserMobile : AbstractChordChooser
{
    private const float InactiveImageIntensity = 0.5f;

    public Image[] chordButtons;

    /// <summary>
    /// Chords beyond the number of buttons are ignored; buttons beyond the number of chords are
    /// deactivated.
    /// </summary>
    public override void SetChordImages(string[] chords)
    {
        for (int i = 0; i < chordButtons.Length; i++)
        {
            if (i < chords.Length)
            {
                chordButtons[i].gameObject.SetActive(true);
                chordButtons[i].sprite = ChordMediaManager.ChordSymbolForChord(chords[i]);
                chordButtons[i].color = Color.white;
            }
            else
            {
                chordButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// index must lie within chordButtons. Every button is first reset to 70x70 at half brightness,
    /// so only the chosen one stays at 84x84 and full white.
    /// </summary>
    public override void SetSelectedChord(int index)
    {
        foreach (Image image in chordButtons)
        {
            image.rectTransform.sizeDelta = new Vector2(70f, 70f);
            image.color = new Color(InactiveImageIntensity, InactiveImageIntensity, InactiveImageIntensity);
        }
        chordButtons[index].rectTransform.sizeDelta = new Vector2(84f, 84f);
        chordButtons[index].color = Color.white;
    }
}
