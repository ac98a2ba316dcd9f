/*
 * Replaces the sibling Text's content once, at Start, with the app string named by appStringName.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AppString : MonoBehaviour
{
    public string appStringName;

    // Use this for initialization
    void Start()
    {
        this.gameObject.GetComponent<Text>().text = AppStrings.StringForName(appStringName);
    }
}
