/*
 * Fades two card images as a card nears the carousel front: Focus(0) shows each at its inspector
 * alpha, Focus(1) hides both, 0.5 gives half.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardDisplayController : MonoBehaviour
{
    [SerializeField]
    private Image graphicA;
    [SerializeField]
    [Range(0f, 1f)]
    private float alphaA;
    [SerializeField]
    private Image graphicB;
    [SerializeField]
    [Range(0f, 1f)]
    private float alphaB;
    public void Focus(float amount)
    {
        Color tmp = graphicA.color;
        tmp.a = (1 - amount) * alphaA;
        graphicA.color = tmp;
        tmp = graphicB.color;
        tmp.a = (1 - amount) * alphaB;
        graphicB.color = tmp;
    }
}
