using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

// Talks to the account and cloud-save server over HTTP. The server's address is the setting
// ACCOUNT_SERVER_URL (an environment variable, or the first line of the file account_server.txt in the
// save folder); with no address every request answers the error "no-server".
//   POST   <url>/account/register  {"email","passwordHash"}  -> {"status":{...},"id","token"}
//   POST   <url>/account/login     {"email","passwordHash"}  -> {"status":{...},"id","token"}
//   GET    <url>/cloudsave   (Authorization: Bearer <token>) -> the packed save files, or {"status":{...}}
//   PUT    <url>/cloudsave   (Authorization: Bearer <token>, body: packed save files) -> {"status":{...}}
//   DELETE <url>/cloudsave   (Authorization: Bearer <token>) -> {"status":{...}}
// A status is {"result":"OK"} or {"result":"ERROR","errorCode":"not-authorized"|"session-does-not-exist"|"not-found"|...}.
public class ParadoxAccountManager
{
	public const string ServerSetting = "ACCOUNT_SERVER_URL";

	public class Status
	{
		public string result;
		public string errorCode;
	}

	public class JsonResponse
	{
		public Status status;
		public string id;
		public string token;

		public bool Ok { get { return status != null && status.result == "OK"; } }

		public static JsonResponse Error(string errorCode)
		{
			return new JsonResponse { status = new Status { result = "ERROR", errorCode = errorCode } };
		}
	}

	public class GetCloudSaveResult
	{
		public Status status;
		public SaveManager.SaveFileCollection files;
	}

	private static ParadoxAccountManager instance;
	public static ParadoxAccountManager Instance
	{
		get
		{
			if (instance == null)
				instance = new ParadoxAccountManager();
			return instance;
		}
	}

	public static string ServerUrl
	{
		get { return Setting(ServerSetting, "account_server.txt"); }
	}

	// A server address set by an environment variable, else by the first line of a file in the save folder.
	public static string Setting(string variable, string fileName)
	{
		var url = Environment.GetEnvironmentVariable(variable);
		if (string.IsNullOrEmpty(url))
		{
			var file = FileFunctions.FilePath(fileName);
			if (File.Exists(file))
				url = File.ReadAllText(file).Split('\n')[0].Trim();
		}
		return string.IsNullOrEmpty(url) ? null : url.TrimEnd('/');
	}

	private static SaveData.ParadoxAccount Account
	{
		get { return SaveManager.Instance.SharedSave.ParadoxAccount; }
	}

	public bool LoggedIn
	{
		get { return Account.AccountSet && !string.IsNullOrEmpty(Account.Token); }
	}

	public static string HashPassword(string password)
	{
		using (var sha = SHA256.Create())
			return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty))).Replace("-", string.Empty).ToLowerInvariant();
	}

	#region Account

	public IEnumerator Login(string email, string password, AsyncValue<JsonResponse> result)
	{
		return SignIn("/account/login", email, password, result);
	}

	public IEnumerator Register(string email, string password, AsyncValue<JsonResponse> result)
	{
		return SignIn("/account/register", email, password, result);
	}

	private IEnumerator SignIn(string path, string email, string password, AsyncValue<JsonResponse> result)
	{
		var hash = HashPassword(password);
		var body = JsonConvert.SerializeObject(new { email = email, passwordHash = hash });
		var request = Send(HTTPMethods.Post, path, Encoding.UTF8.GetBytes(body), "application/json", null);
		if (request != null)
			yield return request;

		var response = ReadJson(request);
		if (response.Ok)
		{
			var account = Account;
			account.Email = email;
			account.PasswordHash = hash;
			account.Id = response.id;
			account.Token = response.token;
			account.AccountSet = true;
			account.OptOut = false;
			SaveManager.Instance.SharedSave.SaveToDisk(); // not SaveSharedToDisk: logging in is not playing, the cloud save screen compares the last played times
		}
		Done(result, response);
	}

	public void Logout()
	{
		var account = Account;
		account.Token = null;
		account.AccountSet = false;
		SaveManager.Instance.SaveSharedToDisk(false);
	}

	#endregion

	#region Cloud save

	public IEnumerator GetCloudSave(AsyncValue<GetCloudSaveResult> result)
	{
		var answer = new GetCloudSaveResult();
		if (!LoggedIn)
		{
			answer.status = JsonResponse.Error("not-authorized").status;
			Done(result, answer);
			yield break;
		}

		var request = Send(HTTPMethods.Get, "/cloudsave", null, null, null);
		if (request != null)
			yield return request;

		var response = request == null ? null : request.Response;
		var contentType = response == null ? null : response.GetFirstHeaderValue("Content-Type");
		if (response != null && response.IsSuccess && contentType != null && contentType.StartsWith("application/octet-stream"))
		{
			try
			{
				answer.files = FileFunctions.UnpackFileCollection(new MemoryStream(response.Data));
				answer.status = new Status { result = "OK" };
			}
			catch (FileFunctions.FileCollectionException e)
			{
				answer.status = JsonResponse.Error(e.errorCode == FileFunctions.FileCollectionException.ErrorCode.SaveNewerThanGame ? "save-too-new" : "save-is-corrupt").status;
			}
			catch (Exception)
			{
				answer.status = JsonResponse.Error("save-is-corrupt").status;
			}
		}
		else
		{
			answer.status = ReadJson(request).status;
		}
		Done(result, answer);
	}

	public IEnumerator UploadSavesToCloud(AsyncValue<JsonResponse> result)
	{
		JsonResponse error;
		var request = Upload(null, out error);
		if (request != null)
			yield return request;
		Done(result, error ?? ReadJson(request));
	}

	// Uploads the saves in the background when the player has an account and keeps cloud saves on.
	public void DoCloudSync()
	{
		if (!LoggedIn || Account.OptOut)
			return;
		JsonResponse error;
		var request = Upload((R, Response) =>
		{
			if (!ReadJson(R).Ok)
				Debug.LogWarning("Cloud sync failed");
		}, out error);
		if (request == null)
			Debug.LogWarning("Cloud sync failed");
	}

	public void DeleteCloudSave()
	{
		if (!LoggedIn)
			return;
		Send(HTTPMethods.Delete, "/cloudsave", null, null, null);
	}

	// Sends the packed saves to the cloud; null when nothing was sent, with the error when it was not for want of a server.
	private HTTPRequest Upload(OnRequestFinishedDelegate callback, out JsonResponse error)
	{
		error = null;
		if (!LoggedIn)
		{
			error = JsonResponse.Error("not-authorized");
			return null;
		}
		var stream = new MemoryStream();
		try
		{
			var names = SaveManager.Instance.SaveFileNames.FindAll(X => File.Exists(FileFunctions.FilePath(X)));
			FileFunctions.PackFileCollection(stream, names);
		}
		catch (Exception)
		{
			error = JsonResponse.Error("cant-pack-saves");
			return null;
		}
		return Send(HTTPMethods.Put, "/cloudsave", stream.ToArray(), "application/octet-stream", callback);
	}

	#endregion

	// Sends a request to the server, with the account's token; null when no server is set.
	private HTTPRequest Send(HTTPMethods method, string path, byte[] body, string contentType, OnRequestFinishedDelegate callback)
	{
		var url = ServerUrl;
		if (url == null)
			return null;
		var request = new HTTPRequest(new Uri(url + path), method, callback);
		if (body != null)
		{
			request.RawData = body;
			request.AddHeader("Content-Type", contentType);
		}
		if (!string.IsNullOrEmpty(Account.Token))
			request.AddHeader("Authorization", "Bearer " + Account.Token);
		return request.Send();
	}

	private static JsonResponse ReadJson(HTTPRequest request)
	{
		if (request == null)
			return JsonResponse.Error("no-server");
		if (request.Response == null)
			return JsonResponse.Error("connection-failed");
		return Parse(request.Response.DataAsText);
	}

	private static JsonResponse Parse(string json)
	{
		try
		{
			var response = JsonConvert.DeserializeObject<JsonResponse>(json);
			return response != null && response.status != null ? response : JsonResponse.Error("bad-response");
		}
		catch (Exception)
		{
			return JsonResponse.Error("bad-response");
		}
	}

	private static void Done<T>(AsyncValue<T> result, T value)
	{
		if (result == null)
			return;
		result.data = value;
		result.done = true;
	}
}
