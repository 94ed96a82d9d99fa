// Stands in for BestHTTP (HTTP client): requests really go out through System.Net.Http; a request can be waited on as a coroutine and calls its callback on the main thread when done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Head, Post, Put, Delete }
	/// <summary>
	/// BestHTTP also has the states Queued, Aborted and ConnectionTimedOut; this stub has only
	/// these five, so a transfer ends as Finished, TimedOut or Error.
	/// </summary>
	public enum HTTPRequestStates { Initial, Processing, Finished, Error, TimedOut }
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }
		public string Message { get; internal set; }
		public byte[] Data { get; internal set; }
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
		/// <summary>
		/// BestHTTP also counts 304 (Not Modified) as a success; this stub does not.
		/// </summary>
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
		internal readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string GetFirstHeaderValue(string name) { string value; return headers.TryGetValue(name, out value) ? value : null; }
	}

	public class HTTPRequest : IEnumerator
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; set; }
		public byte[] RawData { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public HTTPRequestStates State { get; private set; }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }
		public bool IsDone { get { return State >= HTTPRequestStates.Finished; } }

		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		volatile bool done;

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
		}

		public void AddHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Processing;
			HTTPUpdateDelegator.Track(this);
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
			if (RawData != null) message.Content = new ByteArrayContent(RawData);
			foreach (var h in headers)
			{
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
				{
					message.Content.Headers.Remove(h.Key);
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage r = await client.SendAsync(message))
					{
						HTTPResponse response = new HTTPResponse { StatusCode = (int)r.StatusCode, Message = r.ReasonPhrase, Data = await r.Content.ReadAsByteArrayAsync() };
						foreach (var h in r.Headers.Concat(r.Content.Headers)) response.headers[h.Key] = h.Value.First();
						Response = response;
					}
				}
				catch (Exception e)
				{
					Exception = e;
				}
				done = true;
			});
			return this;
		}

		/// <summary>Called on the main thread once the transfer has ended: settles the state and calls back.</summary>
		internal bool Deliver()
		{
			if (!done) return false;
			State = Response != null ? HTTPRequestStates.Finished : Exception is TaskCanceledException ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
			if (Callback != null) Callback(this, Response);
			return true;
		}

		// As a coroutine, the request keeps its caller waiting until it is done.
		public object Current { get { return null; } }
		public bool MoveNext() { return !IsDone && !Deliver(); }
		public void Reset() { }
	}

	/// <summary>The scene object whose Update hands finished requests back to the main thread.</summary>
	public class HTTPUpdateDelegator : MonoBehaviour
	{
		static readonly List<HTTPRequest> pending = new List<HTTPRequest>();

		internal static void Track(HTTPRequest request)
		{
			if (FindObjectOfType<HTTPUpdateDelegator>() == null) new GameObject("HTTP Update Delegator").AddComponent<HTTPUpdateDelegator>();
			pending.Add(request);
		}

		void Update()
		{
			foreach (HTTPRequest r in pending.ToArray())
			{
				if (r.IsDone || r.Deliver()) pending.Remove(r);
			}
		}
	}
}
