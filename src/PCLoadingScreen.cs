using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;

public class PCLoadingScreen : MonoBehaviour{

    bool loadScene = false;
    [SerializeField] private int scene;
    [SerializeField] private Text loadingText;

    void Start () {
        StartCoroutine (LoadNewScene ());
	}

    IEnumerator LoadNewScene()
    {
        float time = 0.0f;

        // Start an asynchronous operation to load the scene.
        AsyncOperation async = SceneManager.LoadSceneAsync(scene);

        // While the asynchronous operation to load the new scene is not yet complete, continue waiting until it's done.

        while (!async.isDone)
        {
            time += Time.deltaTime;

            if (time > 2f) {
                loadingText.text = "LOADING";
            }
            yield return null;
        }
    }
}
