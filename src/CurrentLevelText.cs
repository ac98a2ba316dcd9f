/*
 * Shows the player's level on the attached Text, refreshed each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CurrentLevelText : MonoBehaviour
{
    private Text text;

    void Awake()
    {
        text = GetComponent<Text>();

    }

    void OnEnable()
    {
        text.text = GuitarDiaryManager.Instance().GetPlayerLevel().ToString();
    }
}
