/*
 * Runs when DoLocalize is broadcast: it sets its Text to the config text asset for its key, then
 * replaces that with the localized string when the value is a term in the scene's language source.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Modules.Config;

[System.Serializable]
public class PurchaseScreenLocalizedTextLoader : MonoBehaviour
{
	private string text;
	private string id;

	[SerializeField]
	private string key;

	public GameObject PurchaseScreen;

	public void DoLocalize(bool test)
	{
		Debug.Log( this.transform.name+ ":DoLocalize()");
		Text spawnedText = gameObject.GetComponent<Text>();

		// The last matching pair wins; with no match, the text keeps its previous content.
		foreach (KeyValuePair<string, string> pair in Modules.Config.AppConfig.MonetizationOption.PurchaseScreenConfig.textAssets)
        {
            if(pair.Key == key)
            {
                spawnedText.text = pair.Value;
            }
        }

		if (!string.IsNullOrEmpty(spawnedText.text))
		{
			LanguageSource source = GameObject.FindObjectOfType<LanguageSource>();
			if (source.ContainsTerm(spawnedText.text))
			{
				Debug.Log ("We found the term we can localize");
				spawnedText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm (spawnedText.text);
			}
		}
	}
}
