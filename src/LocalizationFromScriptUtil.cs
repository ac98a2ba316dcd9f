using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public static class LocalizationFromScriptUtil {

	public static string TryGetLocalizationForTerm(string term, string origText = "") {
		LanguageSource source = LocalizationManager.GetSourceContaining(term, false);
		if (source != null && source.ContainsTerm(term) && source.GetTermData(term).GetTranslation(source.GetLanguageIndex(LocalizationManager.CurrentLanguage, true, true)) != string.Empty)
			return source.GetTermData(term).GetTranslation(source.GetLanguageIndex(LocalizationManager.CurrentLanguage, true, true));
		else
			return origText;
	}

	// This is capable of detecting Localizable Strings written in English.
	// We must move towards this method rather than writing the term itself. Ref: DEV - 607
	public static string TryGetLocalizationForString(string stringToBeSearched) {
		Debug.LogWarning("TryGetLocalizationForString searching = " + stringToBeSearched);

		var allTerms = new List<string>();
		allTerms = LocalizationManager.GetTermsList(null); // This returns all terms in the used language source.
		string enTranslation = string.Empty;
		TermData termData;

		// We must search in an english only file so we must use the specific langugage source.
		// So, the corresponding language source must be present in the scene.

		// This is not an extensible solution. Every new language to be supported will need to be added here. Ref: I2 Language Source Gameobjects
		// Do NOT set the active tag in an extra language gameobject otherwise Restore.cs -> ResetLanguagePlayerPref() will break.
		LanguageSource source = GameObject.FindGameObjectWithTag("ActiveLanguageSource").GetComponent<LanguageSource>();

		Debug.LogWarning(source.gameObject.name);

		// Search using English only.
		foreach (var term in allTerms) {
			termData = source.GetTermData(term);
			enTranslation = termData.GetTranslation(source.GetLanguageIndex("English"));

			Debug.LogWarning(enTranslation);

			if (enTranslation == stringToBeSearched) {
				Debug.LogWarning("TryGetLocalizationForString found string = " + stringToBeSearched);
				// If a match is found, return the translation in the user sellected language.
				return termData.GetTranslation(source.GetLanguageIndex(LocalizationManager.CurrentLanguage));
			}
		}

		// Return the original string if none are found.
		return stringToBeSearched;
	}
}
