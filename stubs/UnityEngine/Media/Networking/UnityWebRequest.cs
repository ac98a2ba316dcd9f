// Stand-in for the Unity engine: web requests with upload and download handlers, over the transport of this folder.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		private Task<WebResponse> task;

		private readonly string url, method;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
		}

		public static UnityWebRequest Delete(string uri)
		{
			return new UnityWebRequest(uri, "DELETE");
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var request = new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(formData.data), downloadHandler = new DownloadHandlerBuffer() };
			foreach (KeyValuePair<string, string> header in formData.headers) request.SetRequestHeader(header.Key, header.Value);
			return request;
		}

		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }

		public void SetRequestHeader(string name, string value)
		{
			headers[name] = value;
		}

		public UnityWebRequestAsyncOperation Send()
		{
			task = WebTransport.Send(url, method, uploadHandler == null ? null : uploadHandler.data, headers);
			return new UnityWebRequestAsyncOperation(this);
		}

		public bool isDone
		{
			get { return task != null && task.IsCompleted; }
		}

		private WebResponse Response
		{
			get { return isDone ? task.Result : null; }
		}

		public long responseCode
		{
			get { return Response == null || Response.networkError != null ? 0 : Response.status; }
		}

		public bool isNetworkError
		{
			get { return Response != null && Response.networkError != null; }
		}

		public bool isHttpError
		{
			get { return responseCode >= 400; }
		}

		public string error
		{
			get
			{
				if (isNetworkError) return Response.networkError;
				return isHttpError ? Response.statusLine : null;
			}
		}

		internal void Complete()
		{
			if (downloadHandler != null && Response != null && Response.networkError == null) downloadHandler.data = Response.data;
		}

		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		private readonly UnityWebRequest request;
		private bool completed;

		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			this.request = request;
		}

		public override bool isDone
		{
			get
			{
				if (!completed && request.isDone)
				{
					request.Complete();
					completed = true;
				}
				return completed;
			}
		}
	}

	public class UploadHandler
	{
		public byte[] data { get; protected set; }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class DownloadHandler
	{
		public byte[] data { get; internal set; }

		public string text
		{
			get { return data == null ? null : Encoding.UTF8.GetString(data); }
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}
}
