/*
 * Deactivates its GameObject at startup when the linked handler's urlAndroid is null or empty.
 */
using UnityEngine;

public class HideIfNoLink : MonoBehaviour {
    
    public OpenUrlOnClick urlHandler;

    private void Start() {
        if (string.IsNullOrEmpty(urlHandler.urlAndroid)) {
            gameObject.SetActive(false);
        }
    }

    private void Update() {

    }
    
}
