/*
 * Lazily creates a single host object on first access to Instance; DontDestroyOnLoad keeps it
 * alive across scene loads, so coroutines started on it keep running.
 */
using UnityEngine;

public class CoroutineHostBehaviour : MonoBehaviour
{
    public static CoroutineHostBehaviour Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("CoroutineHost").AddComponent<CoroutineHostBehaviour>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }
    private static CoroutineHostBehaviour instance = null;
}
