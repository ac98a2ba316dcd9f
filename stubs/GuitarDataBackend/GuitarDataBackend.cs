// Stand-in for the app's guitar data REST backend (AppSettings.guitarDataBackendUrl): a small working replacement that
// keeps accounts and their data in memory and answers, on a loopback port, the requests the app sends (BackendController,
// BackendManager, UserManager, InAppEngagementMessageViewer) with the bodies its callers parse. GET / gives the
// connectivity body that Connectivity and InternetChecker look for; the API is under /api. Each user sees only their own
// data, found by the access token that login gives. Files come from an optional folder: the kill switch list
// (GET /appversioninfo), the in-app messages (InAppEngagementMessageFCs.json) and containers/<name>/<file>.
// On its own: dotnet run --project stubs/GuitarDataBackend -- PORT [FOLDER]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public sealed class GuitarDataBackend : IDisposable
{
	const long Ttl = 1209600; // seconds a login lasts: two weeks

	class Account
	{
		public string Id, Email, Password;
		public readonly Dictionary<string, JsonObject> Data = new Dictionary<string, JsonObject>();
		public readonly Dictionary<string, List<JsonObject>> Lists = new Dictionary<string, List<JsonObject>>();
	}

	// The lists kept under each user data record.
	static readonly Dictionary<string, string[]> ListsOf = new Dictionary<string, string[]>
	{
		{ "fCUserData", new[] { "songPlays", "skillProgresses", "dailyProgresses" } },
		{ "ukeUserData", new[] { "ukeSongPlays" } },
	};

	readonly HttpListener listener = new HttpListener();
	readonly string folder;
	readonly DateTime started = DateTime.UtcNow;
	readonly object gate = new object();
	readonly List<Account> accounts = new List<Account>();
	readonly Dictionary<string, (Account user, DateTime created)> tokens = new Dictionary<string, (Account, DateTime)>();
	readonly List<JsonObject> engagementViews = new List<JsonObject>();

	/// <summary>The root address, ending in a slash; the API is at Url + "api".</summary>
	public string Url { get; }

	public GuitarDataBackend(int port = 0, string folder = null)
	{
		this.folder = folder;
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		Task.Run(Serve);
	}

	public static int Main(string[] args)
	{
		using var backend = new GuitarDataBackend(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : null);
		Console.WriteLine("Guitar data backend at " + backend.Url + " (API at " + backend.Url + "api)");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public void Dispose() => listener.Close();

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); } catch (Exception) { return; }
			Task.Run(() => Answer(context));
		}
	}

	void Answer(HttpListenerContext context)
	{
		var request = context.Request;
		string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		// The app's older client sends PUT as a POST with this header.
		string method = request.Headers["X-HTTP-Method-Override"] ?? request.HttpMethod;
		var parts = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
		(int status, byte[] answer) result;
		try
		{
			lock (gate) result = Handle(method, parts, request.QueryString, body);
		}
		catch (System.Text.Json.JsonException e)
		{
			result = Error(400, e.Message);
		}
		try
		{
			context.Response.StatusCode = result.status;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(result.answer, 0, result.answer.Length);
			context.Response.Close();
		}
		catch (Exception) { }
	}

	(int, byte[]) Handle(string method, string[] p, NameValueCollection query, string text)
	{
		if (p.Length == 0 && method == "GET")
			return Json(200, new JsonObject { ["started"] = started.ToString("o"), ["uptime"] = (DateTime.UtcNow - started).TotalSeconds });
		if (p.Length == 1 && p[0] == "appversioninfo" && method == "GET") return File("appversioninfo");
		if (p.Length < 2 || p[0] != "api") return Error(404, "Not found");
		p = p.Skip(1).ToArray();
		var body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();

		if (p[0] == "FCUsers" && method == "POST")
		{
			if (p.Length == 1) return Register((string)body["email"], (string)body["password"]);
			if (p.Length == 2 && p[1] == "login") return Login((string)body["email"], (string)body["password"]);
			if (p.Length == 2 && p[1] == "reset")
				return Find((string)body["email"]) != null ? (204, Array.Empty<byte>()) : Error(404, "Email not found");
		}

		tokens.TryGetValue(query["access_token"] ?? "", out var login);
		var user = login.user;
		if (user == null || DateTime.UtcNow > login.created.AddSeconds(Ttl)) return Error(401, "Authorization Required");

		if (p[0] == "FCUsers" && p.Length == 2 && p[1] == "logout" && method == "POST")
		{
			tokens.Remove(query["access_token"]);
			return (204, Array.Empty<byte>());
		}
		if (p[0] == "FCUsers" && p[1] == "me")
		{
			if (p.Length == 2 && method == "GET") return Json(200, Public(user));
			if (p.Length == 2 && method == "PUT") return Update(user, (string)body["email"], (string)body["password"]);
			if (p.Length >= 3 && ListsOf.ContainsKey(p[2])) return UserData(user, method, p.Skip(2).ToArray(), query, body);
		}
		if (p[0] == "InAppEngagementMessageFCs")
		{
			var messages = Messages();
			if (p.Length == 1 && method == "GET") return Json(200, new JsonArray(messages.Where(m => Matches(m, query)).Select(m => m.DeepClone()).ToArray()));
			if (p.Length == 3 && p[2] == "engagementViews" && method == "POST")
			{
				if (!messages.Any(m => (string)m["id"] == p[1])) return Error(404, "Unknown message " + p[1]);
				body["id"] = NewId();
				body["inAppEngagementMessageFCId"] = p[1];
				body["userId"] = user.Id;
				engagementViews.Add(body);
				return Json(200, body.DeepClone());
			}
		}
		if (p[0] == "containers" && p.Length == 4 && p[2] == "download" && method == "GET")
			return File(Path.Combine("containers", Path.GetFileName(p[1]), Path.GetFileName(p[3])));
		return Error(404, "Not found");
	}

	(int, byte[]) Register(string email, string password)
	{
		if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Error(422, "Email and password are required");
		if (Find(email) != null) return Error(422, "Email already exists");
		var user = new Account { Id = NewId(), Email = email, Password = password };
		accounts.Add(user);
		return Json(200, Public(user));
	}

	(int, byte[]) Login(string email, string password)
	{
		var user = Find(email);
		if (user == null || string.IsNullOrEmpty(password) || user.Password != password) return Error(401, "login failed");
		string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray());
		tokens[token] = (user, DateTime.UtcNow);
		return Json(200, new JsonObject { ["id"] = token, ["ttl"] = Ttl, ["created"] = DateTime.UtcNow.ToString("o"), ["userId"] = user.Id });
	}

	(int, byte[]) Update(Account user, string email, string password)
	{
		var other = Find(email);
		if (other != null && other != user) return Error(422, "Email already exists");
		if (!string.IsNullOrEmpty(email)) user.Email = email;
		if (!string.IsNullOrEmpty(password)) user.Password = password;
		return Json(200, Public(user));
	}

	// The user's data record (fCUserData or ukeUserData) and the lists under it: p is [record] or [record, list] or
	// [record, list, id].
	(int, byte[]) UserData(Account user, string method, string[] p, NameValueCollection query, JsonObject body)
	{
		user.Data.TryGetValue(p[0], out var record);
		if (p.Length == 1)
		{
			if (method == "GET") return record != null ? Json(200, record.DeepClone()) : Error(404, "No " + p[0]);
			if (method != "POST" && method != "PUT") return Error(404, "Not found");
			body["id"] = record != null ? (string)record["id"] : NewId();
			body["fCUsersId"] = user.Id;
			user.Data[p[0]] = body;
			return Json(200, body.DeepClone());
		}
		if (!ListsOf[p[0]].Contains(p[1]) || p.Length > 3) return Error(404, "Not found");
		if (!user.Lists.TryGetValue(p[1], out var list)) user.Lists[p[1]] = list = new List<JsonObject>();
		if (p.Length == 2 && method == "GET") return Json(200, new JsonArray(list.Where(o => Matches(o, query)).Select(o => o.DeepClone()).ToArray()));
		if (p.Length == 2 && method == "POST")
		{
			body["id"] = NewId();
			body[p[0] + "Id"] = record != null ? (string)record["id"] : null;
			list.Add(body);
			return Json(200, body.DeepClone());
		}
		if (p.Length == 3 && method == "PUT")
		{
			var item = list.FirstOrDefault(o => (string)o["id"] == p[2]);
			if (item == null) return Error(404, "Unknown id " + p[2]);
			foreach (var field in body.ToList())
				if (field.Key != "id") item[field.Key] = field.Value?.DeepClone();
			return Json(200, item.DeepClone());
		}
		return Error(404, "Not found");
	}

	// LoopBack-style where filters from the query: filter[where][field]=value, filter[where][field][gt|gte|lt|lte]=value,
	// also nested in [and][n].
	static bool Matches(JsonObject item, NameValueCollection query)
	{
		foreach (string key in query.AllKeys)
		{
			if (key == null || !key.StartsWith("filter[where]")) continue;
			string[] names = key.Substring("filter".Length).Trim('[', ']').Split("][");
			string op = names[names.Length - 1], field = names[names.Length - 2];
			if (op != "gt" && op != "gte" && op != "lt" && op != "lte") { field = op; op = "eq"; }
			string value = item[field]?.ToString();
			if (op == "eq") { if (value != query[key]) return false; continue; }
			if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double have)) return false;
			double limit = double.Parse(query[key], NumberStyles.Float, CultureInfo.InvariantCulture);
			bool ok = op == "gt" ? have > limit : op == "gte" ? have >= limit : op == "lt" ? have < limit : have <= limit;
			if (!ok) return false;
		}
		return true;
	}

	List<JsonObject> Messages()
	{
		string path = folder == null ? null : Path.Combine(folder, "InAppEngagementMessageFCs.json");
		if (path == null || !System.IO.File.Exists(path)) return new List<JsonObject>();
		return ((JsonArray)JsonNode.Parse(System.IO.File.ReadAllText(path))).OfType<JsonObject>().ToList();
	}

	(int, byte[]) File(string name)
	{
		string path = folder == null ? null : Path.Combine(folder, name);
		return path != null && System.IO.File.Exists(path) ? (200, System.IO.File.ReadAllBytes(path)) : Error(404, "No file " + name);
	}

	Account Find(string email) => accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

	static JsonObject Public(Account user) => new JsonObject { ["email"] = user.Email, ["id"] = user.Id };

	static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 24);

	static (int, byte[]) Json(int status, JsonNode node) => (status, Encoding.UTF8.GetBytes(node.ToJsonString()));

	static (int, byte[]) Error(int status, string message) =>
		Json(status, new JsonObject { ["error"] = new JsonObject { ["statusCode"] = status, ["message"] = message } });
}
