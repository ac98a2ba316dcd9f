// Stand-in for the Unity engine: the transport under WWW and UnityWebRequest; files are read, HTTP goes out only to this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	internal class WebResponse
	{
		public long status;
		public string statusLine;
		public Dictionary<string, string> headers = new Dictionary<string, string>();
		public byte[] data = new byte[0];
		// Set when no answer came: the host was not reached or the file not read.
		public string networkError;
		// The folder or file read, for a request that named no web address.
		public string localPath;
	}

	internal static class WebTransport
	{
		private static readonly HttpClient client = new HttpClient();

		public static Task<WebResponse> Send(string url, string method, byte[] body, IDictionary<string, string> headers)
		{
			return Task.Run(async () =>
			{
				var response = new WebResponse();
				try
				{
					Uri uri;
					bool web = Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https");
					if (!web) return ReadLocal(uri != null && uri.IsFile ? uri.LocalPath : url, response);
					// Only this machine is reached; any other host is as if offline.
					if (!uri.IsLoopback) throw new HttpRequestException("Cannot connect to destination host");
					await Request(uri, method, body, headers, response);
				}
				catch (Exception e)
				{
					response.networkError = e.Message;
				}
				return response;
			});
		}

		private static WebResponse ReadLocal(string path, WebResponse response)
		{
			response.localPath = path;
			if (!Directory.Exists(path)) response.data = File.ReadAllBytes(path);
			response.status = 200;
			return response;
		}

		private static async Task Request(Uri uri, string method, byte[] body, IDictionary<string, string> headers, WebResponse response)
		{
			var request = new HttpRequestMessage(new HttpMethod(method), uri);
			if (body != null) request.Content = new ByteArrayContent(body);
			if (headers != null)
				foreach (KeyValuePair<string, string> header in headers)
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(header.Key);
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
			using (HttpResponseMessage answer = await client.SendAsync(request))
			{
				response.status = (long)answer.StatusCode;
				response.statusLine = "HTTP/" + answer.Version + " " + (int)answer.StatusCode + " " + answer.ReasonPhrase;
				foreach (var header in answer.Headers) response.headers[header.Key] = string.Join(", ", header.Value);
				foreach (var header in answer.Content.Headers) response.headers[header.Key] = string.Join(", ", header.Value);
				response.data = await answer.Content.ReadAsByteArrayAsync();
			}
		}
	}
}
