// Stands in for the Facebook Graph API's pages as the library's AnalyticsFacebookController reads them
// (ThirdPartyHosts sends graph.facebook.com to the app server stand-in's signin/graph/ routes): an
// in-process store of pages, each reached by its page access token, with the page's posts and their
// figures. What is in it comes from the caller (AddPage, PostStatus, Like, Engage, React).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Nodes;

namespace ZalteLin.AppServer
{
	/// <summary>
	/// The Graph stand-in's pages: a page is made with AddPage and posts with PostStatus; other users like the
	/// page (Like), see, click and engage with a post (Engage) and react to it (React).
	/// </summary>
	public static class FacebookGraph
	{
		/// <summary>
		/// Posts in one page of a posts listing when the request sets no limit.
		/// </summary>
		public const int PageSize = 25;
		static readonly object Lock = new object();
		static readonly List<Page> Pages = new List<Page>();
		static long lastId = 100000;

		class Page
		{
			public string Id;
			public string AccessToken;
			public int Fans;
			// Newest first, as Graph lists them.
			public readonly List<Post> Posts = new List<Post>();
		}

		class Post
		{
			public string Id;
			public string Message;
			public int Impressions;
			public int Clicks;
			public int EngagedUsers;
			public readonly Dictionary<string, int> Reactions = new Dictionary<string, int>();
		}

		/// <summary>
		/// Makes a page reachable with that page access token; returns the page id.
		/// </summary>
		public static string AddPage(string accessToken)
		{
			lock (Lock)
			{
				var page = new Page { Id = (++lastId).ToString(), AccessToken = accessToken };
				Pages.Add(page);
				return page.Id;
			}
		}

		/// <summary>
		/// Posts a status on the page with that access token; returns the post id (page id _ number).
		/// </summary>
		public static string PostStatus(string accessToken, string message)
		{
			lock (Lock)
			{
				var page = Pages.First(p => p.AccessToken == accessToken);
				var post = new Post { Id = page.Id + "_" + ++lastId, Message = message };
				page.Posts.Insert(0, post);
				return post.Id;
			}
		}

		/// <summary>
		/// That many more users like (are fans of) the page.
		/// </summary>
		public static void Like(string accessToken, int fans)
		{
			lock (Lock)
				Pages.First(p => p.AccessToken == accessToken).Fans += fans;
		}

		/// <summary>
		/// Users see a post (impressions), click in it and engage with it.
		/// </summary>
		public static void Engage(string postId, int impressions, int clicks, int engagedUsers)
		{
			lock (Lock)
			{
				var post = FindPost(postId);
				post.Impressions += impressions;
				post.Clicks += clicks;
				post.EngagedUsers += engagedUsers;
			}
		}

		/// <summary>
		/// Users react to a post with a reaction type (like, love, wow, haha, sad, angry, thankful).
		/// </summary>
		public static void React(string postId, string reaction, int count)
		{
			lock (Lock)
			{
				var post = FindPost(postId);
				post.Reactions[reaction] = post.Reactions.GetValueOrDefault(reaction) + count;
			}
		}

		static Post FindPost(string postId)
		{
			return Pages.SelectMany(p => p.Posts).First(p => p.Id == postId);
		}

		/// <summary>
		/// Answers a Graph request made with a page's token: route is the path after the host, lower
		/// case ("v3.1/me", "v3.1/{page}/posts", "v3.1/{post}/insights/{metric,...}"). Null for "me" with
		/// a token that is no page's, which the sign-in stand-in answers.
		/// </summary>
		internal static Reply Answer(string route, NameValueCollection query)
		{
			string[] seg = route.Split('/');
			string fields = query["fields"] ?? "";
			lock (Lock)
			{
				var page = Pages.FirstOrDefault(p => p.AccessToken == query["access_token"]);
				if (page == null)
					return seg.Length == 2 && seg[1] == "me" ? null : Error(190, "Invalid OAuth access token.");
				if (seg.Length == 2 && seg[1] == "me" && fields.StartsWith("posts"))
				{
					var me = new JsonObject { ["id"] = page.Id };
					// A page with no posts has no posts field, as Graph leaves out an empty edge.
					if (page.Posts.Count > 0)
						me["posts"] = Posts(page, null, PageSize);
					return Ok(me);
				}
				if (seg.Length == 2 && seg[1] == "me" && fields.StartsWith("insights.metric(") && fields.EndsWith(")"))
				{
					var names = fields.Substring(16, fields.Length - 17).Split(',');
					var data = new JsonArray();
					foreach (var name in names)
					{
						int? value = name == "page_fans" ? page.Fans
							: name == "page_impressions" ? page.Posts.Sum(p => p.Impressions)
							: name == "page_engaged_users" ? page.Posts.Sum(p => p.EngagedUsers)
							: null;
						if (value == null)
							return Error(100, "(#100) The value must be a valid insights metric");
						data.Add(Metric(page.Id, name, new JsonArray(new JsonObject { ["value"] = value })));
					}
					return Ok(new JsonObject { ["insights"] = new JsonObject { ["data"] = data }, ["id"] = page.Id });
				}
				if (seg.Length == 3 && seg[1] == page.Id && seg[2] == "posts")
					return Ok(Posts(page, query["after"], int.TryParse(query["limit"], out int limit) && limit > 0 ? limit : PageSize));
				var post = seg.Length == 4 && seg[2] == "insights" ? page.Posts.FirstOrDefault(p => p.Id == seg[1]) : null;
				if (post != null)
				{
					var data = new JsonArray();
					foreach (var name in seg[3].Split(','))
					{
						int? value = name == "post_impressions" ? post.Impressions
							: name == "post_clicks" ? post.Clicks
							: name == "post_engaged_users" ? post.EngagedUsers
							: null;
						// Reactions come as type and count pairs, the shape the library's PostMetrics reads.
						if (name == "post_reactions_by_type_total")
							data.Add(Metric(post.Id, name, new JsonArray(post.Reactions.Select(r => (JsonNode)new JsonObject { ["key"] = r.Key, ["value"] = r.Value }).ToArray())));
						else if (value != null)
							data.Add(Metric(post.Id, name, new JsonArray(new JsonObject { ["value"] = value })));
						else
							return Error(100, "(#100) The value must be a valid insights metric");
					}
					return Ok(new JsonObject { ["data"] = data });
				}
				return Error(100, "Unsupported get request.");
			}
		}

		/// <summary>
		/// One page of the page's posts, newest first, after the post whose id is the cursor.
		/// </summary>
		static JsonObject Posts(Page page, string after, int limit)
		{
			int start = after == null ? 0 : page.Posts.FindIndex(p => p.Id == after) + 1;
			var posts = page.Posts.Skip(start).Take(limit).ToList();
			var paging = new JsonObject { ["cursors"] = new JsonObject { ["before"] = posts.FirstOrDefault()?.Id, ["after"] = posts.LastOrDefault()?.Id } };
			if (start + posts.Count < page.Posts.Count)
				paging["next"] = "https://graph.facebook.com/v3.1/" + page.Id + "/posts?limit=" + limit + "&after=" + posts.Last().Id + "&access_token=" + Uri.EscapeDataString(page.AccessToken);
			var data = posts.Select(p => (JsonNode)new JsonObject
			{
				["type"] = "status",
				["message"] = p.Message,
				["id"] = p.Id,
				["permalink_url"] = "https://www.facebook.com/" + page.Id + "/posts/" + p.Id.Split('_')[1],
			});
			return new JsonObject { ["data"] = new JsonArray(data.ToArray()), ["paging"] = paging };
		}

		static JsonObject Metric(string id, string name, JsonArray values)
		{
			return new JsonObject { ["name"] = name, ["period"] = "lifetime", ["values"] = values, ["id"] = id + "/insights/" + name + "/lifetime" };
		}

		static Reply Ok(JsonNode node)
		{
			return new Reply { Body = node.ToJsonString() };
		}

		static Reply Error(int code, string message)
		{
			return new Reply { Status = 400, Body = new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = "OAuthException", ["code"] = code } }.ToJsonString() };
		}
	}
}
