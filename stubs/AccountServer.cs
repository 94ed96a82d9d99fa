// Stands in for the publisher's account and cloud-save service: an HTTP server on this machine keeping accounts and saves in files of a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	/// <summary>
	///   POST /account/register {"email","passwordHash"} and POST /account/login -> {"status":{"result":"OK"},"id","token"};
	///   GET, PUT, DELETE /cloudsave with "Authorization: Bearer token" -> the saved bytes (application/octet-stream) or a status.
	/// A failure answers {"status":{"result":"ERROR","errorCode":...}}. Accounts are kept in accounts.json, saves in saves/ID.bin.
	/// The game finds it through the setting ACCOUNT_SERVER_URL or account_server.txt in the save folder.
	/// </summary>
	public sealed class AccountServer : LocalServer
	{
		class Account { public string id; public string passwordHash; }

		readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

		public string Folder { get; private set; }

		AccountServer(int port, string folder)
		{
			Folder = folder ?? Path.Combine(Path.GetTempPath(), "account-server-" + port);
			Directory.CreateDirectory(Path.Combine(Folder, "saves"));
			Listen(port);
		}

		public static AccountServer Start(int port, string folder = null) { return new AccountServer(port, folder); }

		protected override void Failed(HttpListenerContext context) { Reply(context, 500, Status("server-error")); }

		protected override void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.TrimEnd('/');
			if (request.HttpMethod == "POST" && (path == "/account/register" || path == "/account/login"))
			{
				JObject body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
				string email = ((string)body["email"] ?? "").Trim().ToLowerInvariant(), hash = (string)body["passwordHash"] ?? "";
				if (email.Length == 0 || hash.Length == 0) { Reply(context, 400, Status("missing-fields")); return; }
				Dictionary<string, Account> accounts = Accounts();
				Account account;
				if (path == "/account/register")
				{
					if (accounts.ContainsKey(email)) { Reply(context, 409, Status("account-exists")); return; }
					account = accounts[email] = new Account { id = Guid.NewGuid().ToString("N"), passwordHash = hash };
					File.WriteAllText(Path.Combine(Folder, "accounts.json"), JsonConvert.SerializeObject(accounts));
				}
				else if (!accounts.TryGetValue(email, out account) || account.passwordHash != hash)
				{
					Reply(context, 401, Status("wrong-credentials"));
					return;
				}
				string token = Guid.NewGuid().ToString("N");
				sessions[token] = account.id;
				JObject answer = Status(null);
				answer["id"] = account.id;
				answer["token"] = token;
				Reply(context, 200, answer);
				return;
			}
			if (path != "/cloudsave") { Reply(context, 404, Status("unknown-request")); return; }

			string auth = request.Headers["Authorization"] ?? "", id;
			if (!auth.StartsWith("Bearer ")) { Reply(context, 401, Status("not-authorized")); return; }
			if (!sessions.TryGetValue(auth.Substring(7), out id)) { Reply(context, 401, Status("session-does-not-exist")); return; }
			string file = Path.Combine(Folder, "saves", id + ".bin");
			switch (request.HttpMethod)
			{
				case "GET":
					if (!File.Exists(file)) { Reply(context, 404, Status("not-found")); return; }
					Reply(context, 200, "application/octet-stream", File.ReadAllBytes(file));
					return;
				case "PUT":
					using (var stream = File.Create(file)) request.InputStream.CopyTo(stream);
					Reply(context, 200, Status(null));
					return;
				case "DELETE":
					File.Delete(file);
					Reply(context, 200, Status(null));
					return;
			}
			Reply(context, 405, Status("unknown-request"));
		}

		Dictionary<string, Account> Accounts()
		{
			string file = Path.Combine(Folder, "accounts.json");
			return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, Account>>(File.ReadAllText(file)) : new Dictionary<string, Account>();
		}

		static JObject Status(string errorCode)
		{
			JObject status = errorCode == null ? new JObject { ["result"] = "OK" } : new JObject { ["result"] = "ERROR", ["errorCode"] = errorCode };
			return new JObject { ["status"] = status };
		}

		static void Reply(HttpListenerContext context, int code, JObject body)
		{
			Reply(context, code, "application/json", Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));
		}
	}

	/// <summary>An HTTP server on this machine at Url, answering one request after another (the account and feed servers).</summary>
	public abstract class LocalServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();

		public string Url { get; private set; }

		protected void Listen(int port)
		{
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(Serve);
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception) { Failed(context); }
			}
		}

		protected abstract void Answer(HttpListenerContext context);

		protected virtual void Failed(HttpListenerContext context) { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes("server error")); }

		protected static void Reply(HttpListenerContext context, int code, string contentType, byte[] body)
		{
			context.Response.StatusCode = code;
			context.Response.ContentType = contentType;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		public void Dispose() { listener.Close(); }
	}
}
