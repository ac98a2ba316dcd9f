using System;
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerPrefsDate
{
    public readonly string PlayerPrefsKey;

    /// <summary>
    /// Constructor for use in reading date from PlayerPrefs
    /// </summary>
    public PlayerPrefsDate(string key)
    {
        PlayerPrefsKey = key;
    }

    /// <summary>
    /// Constructor for use in reading date from PlayerPrefs and defining a default value
    /// </summary>
    public PlayerPrefsDate(string key, DateTime defaultValue)
    {
        PlayerPrefsKey = key;

        if (!PlayerPrefs.HasKey(PlayerPrefsKey))
        {
            dateTime = defaultValue;
        }
    }

    public DateTime dateTime
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerPrefsKey))
            {
                PlayerPrefs.SetString(PlayerPrefsKey, DateTime.UtcNow.ToString("O"));
            }

            return DateTime.ParseExact(PlayerPrefs.GetString(PlayerPrefsKey), "O", null);
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsKey, value.ToUniversalTime().ToString("O"));
        }
    }
}
