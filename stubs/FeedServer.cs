// Stands in for the maker's community feed service that the magazine reads: an HTTP server on this machine serving the posts kept in a folder.
using System.IO;
using System.Net;
using System.Text;

namespace Stubs
{
	/// <summary>Serves GET /head/feeds/{game}/content: the JSON list of posts in posts.json of its folder (an empty list when there is none).
	/// The game finds it through the setting MAGAZINE_FEED_URL or magazine_feed.txt in the save folder.</summary>
	public sealed class FeedServer : LocalServer
	{
		readonly string folder;

		FeedServer(int port, string folder)
		{
			this.folder = folder;
			Listen(port);
		}

		public static FeedServer Start(int port, string folder) { return new FeedServer(port, folder); }

		protected override void Answer(HttpListenerContext context)
		{
			string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			bool feed = context.Request.HttpMethod == "GET" && path.Length == 4 && path[0] == "head" && path[1] == "feeds" && path[3] == "content";
			string file = Path.Combine(folder, "posts.json");
			byte[] body = Encoding.UTF8.GetBytes(!feed ? "not found" : File.Exists(file) ? File.ReadAllText(file) : "[]");
			Reply(context, feed ? 200 : 404, feed ? "application/json" : "text/plain", body);
		}
	}
}
