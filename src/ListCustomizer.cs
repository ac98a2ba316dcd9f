/*
 * Copies spacing onto the assigned vertical layout group once in Awake, skipping this when none is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListCustomizer : MonoBehaviour
{
    public VerticalLayoutGroup listLayoutGroup;
    public float spacing;

    // Use this for initialization
    void Awake()
    {
        if (listLayoutGroup != null)
        {
            listLayoutGroup.spacing = spacing;
        }
    }
}
