/*
 * Holds a tag string, set in the inspector or at runtime and read back through Tag().
 */
using UnityEngine;

public class DynamicTag : MonoBehaviour {

    [SerializeField]
    private string _tagName; 

    public void SetDynamicTag(string name) {
        _tagName = name;
    }

    public string Tag() {
        return _tagName;
    }
}
