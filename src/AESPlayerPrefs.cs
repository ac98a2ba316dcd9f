/*
 * PlayerPrefs whose values are kept AES-encrypted under a prefixed key, with the cipher key
 * derived from the device id. A value that cannot be read back counts as missing.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class AESPlayerPrefs
{
    private const string KeyPrefix = "aes_";

    private static byte[] cipherKey;

    private static byte[] CipherKey
    {
        get
        {
            if (cipherKey == null)
            {
                using (var sha = SHA256.Create())
                {
                    cipherKey = sha.ComputeHash(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
                }
            }
            return cipherKey;
        }
    }

    public static bool Contains(string key)
    {
        return PlayerPrefs.HasKey(KeyPrefix + key);
    }

    public static void SetString(string key, string value)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = CipherKey;
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(value ?? string.Empty);
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            byte[] data = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(data, 0);
            cipher.CopyTo(data, aes.IV.Length);
            PlayerPrefs.SetString(KeyPrefix + key, Convert.ToBase64String(data));
        }
    }

    public static string GetString(string key, string defaultValue = "")
    {
        if (!Contains(key))
        {
            return defaultValue;
        }
        try
        {
            byte[] data = Convert.FromBase64String(PlayerPrefs.GetString(KeyPrefix + key));
            using (var aes = Aes.Create())
            {
                aes.Key = CipherKey;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("AESPlayerPrefs: cannot read " + key + ": " + e.Message);
            return defaultValue;
        }
    }

    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        int value;
        return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        float value;
        return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }
}
