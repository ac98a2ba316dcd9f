/*
 * Setters that copy a title, score text, description and color into the pane's assigned Text and
 * Image elements.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailsPane : MonoBehaviour
{
    public Text m_title;
    public Text m_score;
    public Text m_description;
    public Image m_colorElement;

    public void SetColor(Color color)
    {
        m_colorElement.color = color;
    }

    public void SetDescription(string descriptionText)
    {
        m_description.text = descriptionText;
    }

    public void SetScore(string scoreText)
    {
        m_score.text = scoreText;
    }

    public void SetTitle(string title)
    {
        m_title.text = title;
    }
}
