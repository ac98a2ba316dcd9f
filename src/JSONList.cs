/*
 * Parses a JSON object holding a jsonList string array, using Unity's JsonUtility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JSONList {
	public List<String> jsonList;

	public static JSONList CreateFromJson(string json) {
		return JsonUtility.FromJson<JSONList>(json);
	}
}
