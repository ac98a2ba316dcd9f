/*
 * Serves named strings from the inspector array, passing each English text through a localization
 * lookup for the active scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using UnityEngine.SceneManagement;

public class AppStrings : MonoBehaviour
{
    [SerializeField]
    private KeyValue[] strings;

    private static AppStrings instance;

    /// <summary>
    /// This dictionary is static, so entries from every AppStrings that has woken stay available
    /// after scene changes; a later duplicate key overwrites an earlier one.
    /// </summary>
    private static Dictionary<string, string> nameToString = new Dictionary<string, string>();

    [Serializable]
    public struct KeyValue
    {
        public string key;
        [Multiline]
        public string value;
    }

    public static AppStrings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.Find("AppStrings").GetComponent<AppStrings>();
            }
            return instance;
        }
    }

    public static string StringForName(string name)
    {
        string English = nameToString.ContainsKey(name) ? nameToString[name] : null;

        // The term has the form scene/AppStrings/name, for example Main/AppStrings/Title; the
        // English value, or null for an unknown name, is passed along with it.
        English = LocalizationFromScriptUtil.TryGetLocalizationForTerm(SceneManager.GetActiveScene().name + '/' + "AppStrings" + '/' + name, English);

        return English;
    }

    private void Awake()
    {
        foreach (KeyValue kvp in strings)
        {
            if (kvp.key != null)
            {
                nameToString[kvp.key] = kvp.value;
            }
        }
    }
}
