/*
 * Copies the master Image's sprite onto this object's Image each time it is enabled; later changes
 * to the master are not followed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSlave : MonoBehaviour
{
    public Image master;

    private void OnEnable()
    {
        if (master != null)
        {
            this.GetComponent<Image>().sprite = master.sprite;
        }
    }
}
