using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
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

	private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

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
		var task = Send(HttpMethod.Post, path, new StringContent(body, Encoding.UTF8, "application/json"));
		while (!task.IsCompleted)
			yield return null;

		var response = ReadJson(task);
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

		var task = Send(HttpMethod.Get, "/cloudsave", null);
		while (!task.IsCompleted)
			yield return null;

		if (task.IsFaulted || task.Result == null)
		{
			answer.status = JsonResponse.Error(task.IsFaulted ? "connection-failed" : "no-server").status;
		}
		else if (task.Result.Content.Headers.ContentType != null && task.Result.Content.Headers.ContentType.MediaType == "application/octet-stream" && task.Result.IsSuccessStatusCode)
		{
			try
			{
				var bytes = task.Result.Content.ReadAsByteArrayAsync().Result;
				answer.files = FileFunctions.UnpackFileCollection(new MemoryStream(bytes));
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
			answer.status = ReadJson(task).status;
		}
		Done(result, answer);
	}

	public IEnumerator UploadSavesToCloud(AsyncValue<JsonResponse> result)
	{
		var task = UploadTask();
		while (!task.IsCompleted)
			yield return null;
		Done(result, task.IsFaulted ? JsonResponse.Error("connection-failed") : task.Result);
	}

	// Uploads the saves in the background when the player has an account and keeps cloud saves on.
	public void DoCloudSync()
	{
		if (!LoggedIn || Account.OptOut)
			return;
		UploadTask().ContinueWith(T =>
		{
			if (T.IsFaulted || !T.Result.Ok)
				Debug.LogWarning("Cloud sync failed");
		});
	}

	public void DeleteCloudSave()
	{
		if (!LoggedIn)
			return;
		Send(HttpMethod.Delete, "/cloudsave", null).ContinueWith(T => { });
	}

	private async Task<JsonResponse> UploadTask()
	{
		if (!LoggedIn)
			return JsonResponse.Error("not-authorized");
		var stream = new MemoryStream();
		try
		{
			var names = SaveManager.Instance.SaveFileNames.FindAll(X => File.Exists(FileFunctions.FilePath(X)));
			FileFunctions.PackFileCollection(stream, names);
		}
		catch (Exception)
		{
			return JsonResponse.Error("cant-pack-saves");
		}
		var content = new ByteArrayContent(stream.ToArray());
		content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
		var response = await Send(HttpMethod.Put, "/cloudsave", content);
		if (response == null)
			return JsonResponse.Error("no-server");
		return Parse(await response.Content.ReadAsStringAsync());
	}

	#endregion

	private Task<HttpResponseMessage> Send(HttpMethod method, string path, HttpContent content)
	{
		var url = ServerUrl;
		if (url == null)
			return Task.FromResult<HttpResponseMessage>(null);
		var request = new HttpRequestMessage(method, url + path);
		request.Content = content;
		if (!string.IsNullOrEmpty(Account.Token))
			request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Account.Token);
		return client.SendAsync(request);
	}

	private static JsonResponse ReadJson(Task<HttpResponseMessage> task)
	{
		if (task.IsFaulted || task.IsCanceled)
			return JsonResponse.Error("connection-failed");
		if (task.Result == null)
			return JsonResponse.Error("no-server");
		return Parse(task.Result.Content.ReadAsStringAsync().Result);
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
