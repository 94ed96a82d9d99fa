// Stands in for the maker's community feed service that the magazine reads: an HTTP server on this machine serving the posts kept in a folder.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
	/// <summary>Serves GET /head/feeds/{game}/content: the JSON list of posts in posts.json of its folder (an empty list when there is none).
	/// The game finds it through the setting MAGAZINE_FEED_URL or magazine_feed.txt in the save folder.</summary>
	public sealed class FeedServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string folder;

		public string Url { get; private set; }

		FeedServer(int port, string folder)
		{
			this.folder = folder;
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(Serve);
		}

		public static FeedServer Start(int port, string folder) { return new FeedServer(port, folder); }

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
				bool feed = context.Request.HttpMethod == "GET" && path.Length == 4 && path[0] == "head" && path[1] == "feeds" && path[3] == "content";
				string file = Path.Combine(folder, "posts.json");
				byte[] body = Encoding.UTF8.GetBytes(!feed ? "not found" : File.Exists(file) ? File.ReadAllText(file) : "[]");
				context.Response.StatusCode = feed ? 200 : 404;
				context.Response.ContentType = feed ? "application/json" : "text/plain";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		public void Dispose() { listener.Close(); }
	}
}
