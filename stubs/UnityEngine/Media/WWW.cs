// Stand-in for the Unity engine: WWW downloads and forms, over the transport of UnityEngine.Networking.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
	// Yielded from a coroutine, it waits until the download is done.
	public class WWW : IEnumerator, IDisposable
	{
		private readonly Task<WebResponse> task;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = WebTransport.Send(url, postData == null ? "GET" : "POST", postData, headers);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return task.IsCompleted; }
		}

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		private WebResponse Response
		{
			get { return task.Result; }
		}

		// Null on success; a failed request or an HTTP status of 400 and up gives its reason.
		public string error
		{
			get
			{
				if (!isDone) return null;
				if (Response.networkError != null) return Response.networkError;
				return Response.status >= 400 ? Response.statusLine.Substring(Response.statusLine.IndexOf(' ') + 1) : null;
			}
		}

		public byte[] bytes
		{
			get { return isDone ? Response.data : new byte[0]; }
		}

		public string text
		{
			get { return isDone ? Encoding.UTF8.GetString(Response.data) : ""; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				if (!isDone || Response.statusLine == null) return new Dictionary<string, string>();
				var headers = Response.headers.ToDictionary(h => h.Key.ToUpperInvariant(), h => h.Value);
				headers["STATUS"] = Response.statusLine;
				return headers;
			}
		}

		public Texture2D texture
		{
			get
			{
				var texture = new Texture2D(2, 2);
				texture.LoadImage(bytes);
				return texture;
			}
		}

		// A bundle from the folder or zip read, or from a zip downloaded.
		public AssetBundle assetBundle
		{
			get
			{
				if (!isDone || error != null) return null;
				return Response.localPath != null ? AssetBundle.LoadFromFile(Response.localPath) : AssetBundle.FromZip(System.IO.Path.GetFileName(new Uri(url).AbsolutePath), new System.IO.MemoryStream(bytes));
			}
		}

		public void Dispose() { }

		object IEnumerator.Current
		{
			get { return null; }
		}

		bool IEnumerator.MoveNext()
		{
			return !isDone;
		}

		void IEnumerator.Reset() { }
	}

	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		internal Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
		}
	}
}
