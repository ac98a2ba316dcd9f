/*
 * Copies files from the streaming assets folder into persistent data storage as a coroutine,
 * skipping any already present, then calls complete.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class FileUtils
{
	public static string GetBundlePathForLoadFromFile(string relativePath)
	{
		return Path.Combine(Application.streamingAssetsPath, relativePath);
	}

	public static IEnumerator CopyFilesToSharedFolder(string[] files, Action complete)
	{
		yield return null;
		foreach (string f in files)
		{
			string destination = Path.Combine(Application.persistentDataPath, f);
			// Existing copies are never overwritten.
			if (!File.Exists(destination))
			{
				WWW www = new WWW(Path.Combine(Application.streamingAssetsPath, f));
				yield return www;
				// A failed read is logged and that file is skipped, and complete is still called
				// after the loop.
				if (www.error != null)
				{
					Debug.LogError("Error downloading file " + www.url + " error " + www.error + "\n");
				}
				else
				{
					// Creates any nested folders that a relative path needs.
					Directory.CreateDirectory(Path.GetDirectoryName(destination));
					using (FileStream fileStream = File.Create(destination))
					{
						fileStream.Write(www.bytes, 0, www.bytes.Length);
						fileStream.Close();
					}
				}
			}
		}
		complete();
		yield break;
	}
}
