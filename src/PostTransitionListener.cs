/*
 * Holds references to UI layers and a static login flag; its TransitionEnded handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class PostTransitionListener : MonoBehaviour
{
    public GameObject storeLayer;
    public GameObject songListLayer;
    public GameObject gameLayer;
    public GameObject mainMenuLayer;
	public GameObject songMenuLayer;
	public GameObject promoCodeLayer;
    public GameObject onBoardWelcome;
    public LayerManager layerManager;

    /// <summary>
    /// Static, so every instance shares it; no code in this class sets it.
    /// </summary>
    public static bool loggedInToKii = false;

    [HideInInspector]
    public void TransitionEnded(GameObject endLayer)
    {

    }
}
