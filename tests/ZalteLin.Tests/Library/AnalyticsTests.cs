using System.Threading.Tasks;
using Tweetinvi;
using Tweetinvi.Models;
using Xunit;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Tests.Library
{
	public class AnalyticsTests
	{
		const string Page2 = "https://graph.facebook.com/v3.1/page/2";

		static string Graph(string url)
		{
			if (!url.Contains("access_token=page-token") && !url.StartsWith(Page2))
				return null;
			if (url.Contains("fields=posts"))
				return "{\"posts\":{\"data\":[{\"id\":\"p3\"},{\"id\":\"p2\"}],\"paging\":{\"next\":\"" + Page2 + "\"}}}";
			if (url.StartsWith(Page2))
				return "{\"data\":[{\"id\":\"p1\"}],\"paging\":{}}";
			int value = url.Contains("page_fans") ? 42 : url.Contains("page_impressions") ? 1000 : 7;
			return "{\"insights\":{\"data\":[{\"values\":[{\"value\":" + value + "}]}]}}";
		}

		static AuthenticationInstance PageInstance() => new AuthenticationInstance { FacebookPage = new JS_FacebookPage { oauthToken = "page-token" } };

		[Fact]
		public void Facebook_CountsPostsOverAllPagesAndReadsThePageMetrics()
		{
			FakeGraph.Use(Graph);
			var controller = new AnalyticsFacebookController();
			var instance = PageInstance();

			Assert.Equal(3, controller.TotalPosts(instance));
			Assert.Equal(42, controller.TotalPageLikes(instance));
			Assert.Equal(1000, controller.TotalImpressions(instance));
			Assert.Equal(7, controller.TotalEngagment(instance));
		}

		// Slip: a paging address answers with the page itself, which was read as InsitePostsData.
		[Fact]
		public void Facebook_GetPostsReadsThePageBehindAPagingAddress()
		{
			FakeGraph.Use(Graph);
			var controller = new AnalyticsFacebookController();
			var first = controller.GetPosts(PageInstance());

			var next = controller.GetPosts(first.paging.next);

			Assert.Equal("p1", Assert.Single(next.data).id);
		}

		[Fact]
		public async Task Twitter_CountsTheAccountsTweetsAndTheEngagementOfThoseTheAppSent()
		{
			TwitterService.AddAccount("tw-token", "tw-secret");
			long sent = TwitterService.PostTweet("tw-token", "from the app");
			long reply = TwitterService.PostTweet("tw-token", "a reply", isReply: true);
			long byHand = TwitterService.PostTweet("tw-token", "by hand");
			TwitterService.Engage(sent, 2, 5);
			TwitterService.Engage(byHand, 100, 100);
			var instance = new AuthenticationInstance { TwitterUserCradentials = new TwitterCredentials("ck", "cs", "tw-token", "tw-secret") };
			var history = new[] { new JS_PostHistory { postToTwitter = "https://twitter.com/u/status/" + sent }, new JS_PostHistory { postToTwitter = "failed" } };
			var controller = new AnalyticsTwitterController();

			Assert.Equal(3, controller.TotalPosts(instance));
			Assert.Equal(7, await controller.TotalEngagment(instance, history));
			Assert.Equal(2, (await controller.GetTweets(instance)).Count);
			Assert.Single(await controller.GetTweetsSince(sent, instance));
		}
	}
}
