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
#if UNITY_IOS
        text.text = iOSText;
#elif UNITY_ANDROID
        text.text = AndroidText;
        if (LocalizationKey == null || !LocalizationKey.EndsWith("_ANDROID"))
            LocalizationKey += "_ANDROID";
#else
        text.text = StandaloneText;
#endif
    }
    private void OnEnable()
	{
		text.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm(LocalizationKey, text.text);
	}
}
