using UnityEngine;

public class ActionDebugger : MonoBehaviour
{
    public void DebugIntEvent(int i)
    {
        Debug.Log(i);
    }
}
