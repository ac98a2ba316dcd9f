/*
 * When flagged as a hyperlink, a click looks up this button's key in the remote purchase-screen
 * text assets and opens the matching value as a URL.
 */
using System.Collections.Generic;
using Modules.Config;
using UnityEngine;

public class ConfigurableButton : MonoBehaviour
{
    [SerializeField]
    private bool hyperlink = false;

    [SerializeField]
    private int slot = 0;

    [SerializeField]
    string key;

    public void OnClick()
    {
        if(hyperlink)
        {
            string link = string.Empty;
            // The last pair with a matching key wins; with no match the link stays empty and is
            // still handed to OpenURL.
            foreach (KeyValuePair<string, string> pair in AppConfig.MonetizationOption.PurchaseScreenConfig.textAssets)
            {
                if(pair.Key == key)
                {
                    link = pair.Value;
                }
            }
            Application.OpenURL(link);
        }
    }
}
