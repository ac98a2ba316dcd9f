/*
 * Keeps one random GUID string in AESPlayerPrefs as the device's anonymous code, creating it on
 * the first request and returning the stored value after that; Start requests it so the code
 * exists from the first run.
 */
using UnityEngine;


using System;

public class GuitarDataLogger : MonoBehaviour
{
#region Static Reporting
    private const string GUITARDATA_CODE = "GUITARDATA_CODE";

    public static string GetGuitarDataCode()
    {
        string code = AESPlayerPrefs.GetString(GUITARDATA_CODE);
        // Null or empty counts as missing, so a cleared value is replaced by a fresh GUID.
        if(code == null || code.Length <= 0)
        { 
            // We need to initialize a guitar data code based on guid
            string guid = System.Guid.NewGuid().ToString();
            AESPlayerPrefs.SetString(GUITARDATA_CODE, guid);
            code = guid;
        }

        return code;
    }
#endregion
    public void ReportGuitarCodeSongEvent(string songEvent, string usercode)
    {
    }

    public string GetGuitarCodeIssuer()
    {
        return null;
    }

    // Use this for initialization
    void Start()
    {
        string userCode = GetGuitarDataCode();

        // log an event
        ReportGuitarCodeSongEvent("someEvent", userCode);
    }
    
    // Update is called once per frame
    void Update()
    {

    }
}
