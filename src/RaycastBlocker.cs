using UnityEngine;

public class RaycastBlocker : MonoBehaviour
{
    private static RaycastBlocker _instance;
    private float disableFailSafeTime = 0;
    // Use this for initialization
    void Start()
    {
        _instance = this;
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Auto disable safety check. If the blocker has been enabled but has taken to long. Disable it. Prevents game soft lock
		if(gameObject.activeInHierarchy && disableFailSafeTime < Time.time)
        {
            gameObject.SetActive(false);
        }

    }

    public static void BlockRaycasts()
    {
        _instance.gameObject.SetActive(true);
        _instance.disableFailSafeTime = Time.time + 1; // the blocker can never stay up for more than a second before forcing itself down.
    }

    public static void EnableRaycasts()
    {
        _instance.gameObject.SetActive(false);
    }
}
