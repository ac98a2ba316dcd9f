/*
 * Sends migration start and finish events as a JSON POST to a logging service without waiting for
 * the reply. StoreMigrationEvent builds the body by string concatenation, and a coroutine on
 * CoroutineHostBehaviour.Instance then waits for the request and logs only failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text;
using Peldevio;
using Peldevio.Utility;
using Ext = Peldevio.Utility.Extensions;

namespace Melnovel {

	public class MigrationCloudLogger : BasicObject {

		private static string loggerServiceUrl = "https://migration-logger.example/api/debugger/lp";

		
		/// <summary>
		/// Start events always report success as true.
		/// </summary>
		public static void StoreMigrationStartedEvent(string id, string info, string originalData)  {
			StoreMigrationEvent(true, id, info, originalData, true);
		}


		public static void StoreMigrationFinishedEvent(string id, string info, string originalData, bool success)  {
			StoreMigrationEvent(false, id, info, originalData, success);
		}


		private static void StoreMigrationEvent(bool isStart, string id, string info, string originalData, bool success) {

			// Base64 keeps the raw data free of quotes and apostrophes, so the apostrophe-to-quote
			// replacement below cannot corrupt it.
			string convertedString = Convert.ToBase64String(Encoding.UTF8.GetBytes(originalData));

			string dataString = "{ 'type': '" + (isStart ? "started" : "finished") + "', " +
				"'id':'" + EscapeJson(id) + "', " + 
				"'info':'" + EscapeJson(info) + "', " +
				"'originalData': '"  + convertedString + "', "+
				"'success': " + boolToJsonBool(success) + " }";
			
			//change apostrophes to quotationmark
			dataString = dataString.Replace("\'", "\"");

			byte[] bytes = Encoding.UTF8.GetBytes(dataString);

			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			headers.Add("Accept", "application/json; charset=utf-8"); 

			CoroutineHostBehaviour.Instance.StartCoroutine(LoadingRoutine(new WWW(loggerServiceUrl, bytes, headers)));
		}


		/// <summary>
		/// Polls every 0.25 seconds until the request is done, logs the error if there is one, and
		/// then disposes the request.
		/// </summary>
		private static IEnumerator LoadingRoutine(WWW www) {
			var waitSeconds = new WaitForSeconds(0.25f);
			while (!www.isDone) {
				yield return waitSeconds;
			}
			if (!www.isDone || !string.IsNullOrEmpty(www.error)) {
				Failure(www.error);
			} else {
				Success();
			}
			www.Dispose();
		}


		private static string EscapeJson(string s) {
			if (s == null) {
				return "";
			}
			var sb = new StringBuilder();
			foreach (char c in s) {
				if (c == '\\') {
					sb.Append("\\\\");
				} else if (c == '"') {
					sb.Append("\\\"");
				} else if (c == '\'' || c < ' ') {
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}


		private static void Success() {
		}


		private static void Failure(string error) {
			Debug.LogError("MigrationCloudLogger.Failure(): Request failed with error: " + error);
		}


		private static string boolToJsonBool(bool val) {
			if(val) {
				return "true";
			} else {
				return "false";
			}
		}
	}
}
