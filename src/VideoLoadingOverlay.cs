using UnityEngine;

public class VideoLoadingOverlay : MonoBehaviour {
    public GameObject icon;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
