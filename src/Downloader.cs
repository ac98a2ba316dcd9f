/*
 * Runs one web request as a coroutine, polling it every quarter second and reporting progress
 * until it finishes or stalls. Load builds the request and starts LoadingRoutine, which then takes
 * either the failure path or the success path. On success it passes a Result whose text unpacks a
 * gzip body when the headers say so.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Downloader : MonoBehaviour
{
	/// <summary>
	/// Downloaded data.
	/// </summary>
	public abstract class Result
	{
		/// <summary>
		/// Raw bytes of downloaded data.
		/// </summary>
		/// <value>The bytes.</value>
		public abstract byte[] bytes { get; }

		/// <summary>
		/// The text.
		/// </summary>
		/// <value>The text.</value>
		public abstract string text { get; }
	}

	// -------

	private class ResultImplementation : Result
	{
		private WWW www;
		private string str;

		public ResultImplementation(WWW www)
		{
			this.www = www;
		}

		// -------

		public override byte[] bytes { get { return www.bytes; } }
		public override string text
		{
			get
			{
				// Text is built once and cached in str; before the request is done, or when the
				// body is empty, this returns null and caches nothing.
				if (str == null && www.isDone && www.bytes.Length > 0)
				{
					if (www.responseHeaders.ContainsKey("CONTENT-ENCODING") && www.responseHeaders["CONTENT-ENCODING"].Contains("gzip"))
					{
						// The buffer is sized from the gzip data itself; if the first lzip call
						// yields no bytes a second is tried, and only when both fail is an
						// exception thrown.
						byte[] uncompressedBytes = new byte[lzip.gzipUncompressedSize(www.bytes)];
						int uncompressedBytesSize = lzip.unGzip2(www.bytes, uncompressedBytes);
						if (uncompressedBytesSize <= 0)
						{
							uncompressedBytesSize = lzip.unGzip(www.bytes, uncompressedBytes, true, true);
						}
						if (uncompressedBytesSize > 0)
						{
							str = System.Text.Encoding.UTF8.GetString(uncompressedBytes);
						}
						else
						{
							throw new Exception("Unable to decompress server response from " + www.url);
						}
					}
					else
					{
						str = www.text;
					}
				}
				return str;
			}
		}
	}
	
	private readonly WaitForSeconds waitSeconds = new WaitForSeconds(0.25F);

	private const float FirstResponseTimeOut = 30.0F;
	private const float NoProgressTimeOut = 30.0F;

	public void Load(string url, Dictionary<string, string> headers, bool isPost, Action<Result> success, Action failure = null, Action<float> progress = null)
	{
		// A non-null body makes WWW send a POST, so a one-byte body is passed when isPost is set.
		StartCoroutine(LoadingRoutine(new WWW(url, isPost ? new byte[] { 0 } : null, headers), success, failure, progress));
	}

	// -------

	private IEnumerator LoadingRoutine(WWW www, Action<Result> success, Action failure, Action<float> progress)
	{
		if (progress != null)
		{
			progress(0.0F);
		}

		float previousProgress = www.progress;
		float previousTime = Time.time;

		while (!www.isDone)
		{
			yield return waitSeconds;

			float currentTime = Time.time;
			float currentProgress = www.progress;

			// previousTime moves only when progress rises, so both limits count from the last
			// advance: progress stuck at 0.4 from t=10 aborts at the first poll past t=40.
			float elapsedTime = currentTime - previousTime;

			if (currentProgress == 0.0F)
			{
				if (elapsedTime > FirstResponseTimeOut)
				{
					break;
				}
			}
			else if (currentProgress <= previousProgress)
			{
				if (elapsedTime > NoProgressTimeOut)
				{
					break;
				}
			}
			else
			{
				previousTime = currentTime;
				previousProgress = currentProgress;

				if (progress != null)
				{
					progress(currentProgress);
				}
			}
		}

		// Reaching here while the request is not done means a timeout broke the loop, and that is
		// handled like a reported error.
		if (www.isDone == false || string.IsNullOrEmpty(www.error) == false)
		{
			Utility.Log.Message(string.Concat("Can't connect to url: ", www.error));
			www.Dispose();
			if (failure != null)
			{
				failure();
			}
		}
		else
		{
			if (progress != null)
			{
				 progress(1.0F);
				 // One frame passes between the final progress report and success.
				 yield return null;
			}

			if (success != null)
			{
				success(new ResultImplementation(www));
			}
		}
	}
}
