/*
 * Picks the interface language from the device's system language once at startup and applies it
 * through an I2 language setter.
 */
using UnityEngine;


public class currentlanguage : MonoBehaviour
{
    public I2.Loc.SetLanguage languageSetter;
    private void Start()
    {
        // At most one of these checks matches. A language outside these six leaves _Language as it
        // already was when ApplyLanguage runs.
        if (Application.systemLanguage == SystemLanguage.English)
        {
            languageSetter._Language = "English";
        }

        if (Application.systemLanguage == SystemLanguage.German)
        {
            languageSetter._Language = "German";
        }

        if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            languageSetter._Language = "Spanish";
        }

        if (Application.systemLanguage == SystemLanguage.Portuguese)
        {
            languageSetter._Language = "Portuguese";
        }
        if (Application.systemLanguage == SystemLanguage.Italian)
        {
            languageSetter._Language = "Italian";
        }
        if (Application.systemLanguage == SystemLanguage.French)
        {
            languageSetter._Language = "French";
        }

        // ApplyLanguage must come after the checks so that the chosen name takes effect.
        languageSetter.ApplyLanguage();
    }

}
