using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Text))]
public class PlatformText : MonoBehaviour
{
    [SerializeField]
	private string LocalizationKey; // do not rename as legacy data may depend on deserializing with this name.
    
    [Multiline]
    public string iOSText;
    [Multiline]
    public string AndroidText;
    [Multiline]
    public string StandaloneText;
    
    private Text text;
    
    private void Awake()
    {
        text = GetComponent<Text>();
        text.text = AndroidText;
        LocalizationKey += "_ANDROID";
    }
    private void OnEnable()
	{
		text.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm(LocalizationKey, text.text);
	}
}
