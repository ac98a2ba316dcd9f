/*
 * Holds static helpers for text files under a localStore folder in the persistent data path, plus
 * JSON and CSV parsing helpers. Per-file paths end in the user email stored in PlayerPrefs, with a
 * fallback built from AccessManager.GuitarDataCode, so each user gets separate copies of a file
 * name. Saving, appending and deleting report failure as false, while LoadTextFromFile lets read
 * errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using LitJson;

public static class LocalData {
    // fileName should contain extension
    public static bool FileExists(string fileName) {
        // Multi - User Local Data
        string path = Application.persistentDataPath + "/localStore/" + fileName + "_" + PlayerPrefs.GetString (UserManager.UserEmail, AccessManager.GuitarDataCode + "@mellevel.net");

        return File.Exists(path);
    }


	public static bool SaveTextToFile(string fileName, string text) {
        // Multi - User Local Data
        string path = Application.persistentDataPath + "/localStore/" + fileName + "_" + PlayerPrefs.GetString (UserManager.UserEmail, AccessManager.GuitarDataCode + "@mellevel.net");

        try {
			// Only saving creates the folder. AppendTextToFile does not, so appending before any
			// save returns false.
			Directory.CreateDirectory(Application.persistentDataPath + "/localStore/");
			File.WriteAllText(path, text);
		}
		catch (Exception ex) {
            Debug.Log(ex.Message);
			return false;
		}

		return true;
	}

	public static bool DeleteAllLocalFiles() {
        try {
			// Deletes every file in localStore for all users, since no per-user suffix is applied
			// here. A missing folder makes GetFiles throw, and the method returns false.
			string[] files = Directory.GetFiles(Application.persistentDataPath + "/localStore/");
			foreach (string file in files) {
				File.Delete(file);
			}
			return true;
		}
		catch (Exception) {
			return false;
        }
	}

	public static string LoadTextFromFile(string fileName) {
        // Multi - User Local Data
        string path = Application.persistentDataPath + "/localStore/" + fileName + "_" + PlayerPrefs.GetString (UserManager.UserEmail, AccessManager.GuitarDataCode + "@mellevel.net");

		string text = string.Empty;
		try {
			text = File.ReadAllText(path);
		}
		catch (Exception ex) {
			throw ex;
		}

		return text;
	}

	public static bool AppendTextToFile(string fileName, string text) {
        // Multi - User Local Data
        string path = Application.persistentDataPath + "/localStore/" + fileName + "_" + PlayerPrefs.GetString (UserManager.UserEmail, AccessManager.GuitarDataCode + "@mellevel.net");

        try {
			File.AppendAllText(path, text);
		}
		catch (Exception) {
			return false;
		}

		return true;
	}

	public static T[] ReadJsonArray<T>(string json) {
		// JsonUtility cannot parse a top-level array, so the text is wrapped as Wrapper's array
		// field: [1,2] becomes { "array": [1,2]}.
		string newJson = "{ \"array\": " + json + "}";
		Wrapper<T> wrapper = JsonUtility.FromJson <Wrapper<T>>(newJson);
		return wrapper.array;
	}

	// Read json array into array object
	public static T[] ReadJsonArrayToList<T>(string jsonArray) {
		return JsonMapper.ToObject<T[]>(jsonArray);
	}

	public static string RemoveParametersFromJson(string[] parameters, string json) {
		foreach (string parameter in parameters) {
			// Removes "key": together with either a quoted value or everything up to the next
			// comma or brace, then tidies commas. Removing "b" from {"a":1,"b":2} leaves {"a":1,},
			// and the ",}" rule turns that into {"a":1}.
			Regex regex = new Regex("\"" + parameter + "\":(\".*?\"|[^,}]*)");
			json = regex.Replace(json, string.Empty);
			json = json.Replace("{,", "{");
            json = json.Replace(",}", "}");
            json = json.Replace(",,", ",");


        }
		return json;
	}

	public static T[] ReadJSONListToArrayObjects<T>(JSONList list) {
		// returns array of objects from list of json strings
		int count = list.jsonList.Count;
		T[] arr = new T[count];
		for (int i = 0; i < list.jsonList.Count; i++) {
			arr[i] = JsonUtility.FromJson<T>(list.jsonList[i]);
		}
		return arr;
	}

	public static List<string> ConvertToJSONList<T>(List<T> list) {
		List<string> jsonList = new List<string>();
		foreach (var obj in list) {
			jsonList.Add(JsonUtility.ToJson(obj));
		}
		return jsonList;
	}

	public static List<T> ReadJSONListToListObjects<T>(JSONList list) {
		// returns list of objects from list of json strings
		int count = list.jsonList.Count;
		List<T> l = new List<T>();
		for (int i = 0; i < list.jsonList.Count; i++) {
			l.Add(JsonUtility.FromJson<T>(list.jsonList[i]));
		}
		return l;
	}

	/// <summary>
	/// Trim also strips a '\r' before a newline. Every comma separates values, and a trailing
	/// newline yields a last entry holding one empty string.
	/// </summary>
	public static List<string[]> ReadCSVToStringLists (string csvData) {
		var list = new List<string[]>();

		string[] lines = csvData.Split('\n');
		
		foreach (var line in lines) {  
			string[] values = line.Trim().Split(',');
			list.Add(values);
		}

		return list;
	}

	[Serializable]
    private class Wrapper<T> {
        public T[] array;
    }
}
