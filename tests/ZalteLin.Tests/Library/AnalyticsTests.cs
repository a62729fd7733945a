/*
 * Checks the Facebook and Twitter analytics controllers against local graph and tweet services
 * seeded inside each test. For Facebook it reads page fans, impressions, a post count that spans
 * two pages, paging, and per-post metrics with reactions. It also checks that a dropped request
 * gives -1 or null. For Twitter, engagement counts only tweets that the post history links.
 * TestServer.Start runs before the graph is seeded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Tweetinvi;
using Tweetinvi.Models;
using Xunit;
using ZalteLin.AppServer;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Models.FacebookDataModels;

namespace ZalteLin.Tests.Library
{
	public class AnalyticsTests
	{
		/// <summary>A request that finds no host, as after a network drop.</summary>
		class Dropped : IWebRequestCreate
		{
			/// <summary>
			/// Every request made through this creator goes to a local port where nothing listens,
			/// so it fails like a lost connection.
			/// </summary>
			public WebRequest Create(Uri uri) => WebRequest.Create("http://localhost:1/");
		}

		[Fact]
		public void Facebook_ReadsThePagesFansItsPostsOverTwoPagesAndAPostsMetrics()
		{
			TestServer.Start();
			// A fresh token keeps this page apart from pages that other runs add.
			string token = Guid.NewGuid().ToString("N");
			string page = FacebookGraph.AddPage(token);
			string oldest = FacebookGraph.PostStatus(token, "post 0");
			// PageSize newer posts fill the first page, so the oldest lands alone on the second;
			// TotalPosts must follow paging to reach PageSize + 1.
			for (int i = 1; i <= FacebookGraph.PageSize; i++)
				FacebookGraph.PostStatus(token, "post " + i);
			FacebookGraph.Like(token, 42);
			FacebookGraph.Engage(oldest, 120, 9, 11);
			FacebookGraph.React(oldest, "love", 3);
			var instance = new AuthenticationInstance { FacebookPage = new JS_FacebookPage { oauthToken = token } };
			var controller = new AnalyticsFacebookController();

			Assert.Equal(42, controller.TotalPageLikes(instance));
			Assert.Equal(120, controller.TotalImpressions(instance));
			Assert.Equal(FacebookGraph.PageSize + 1, controller.TotalPosts(instance));
			var first = controller.GetPosts(instance);
			Assert.Equal(FacebookGraph.PageSize, first.data.Count);
			Assert.Equal(oldest, Assert.Single(controller.GetPosts(first.paging.next).data).id);
			var metrics = controller.GetPostMetrics(oldest, instance);
			Assert.Equal((9, 11, 120), (metrics.postClicks, metrics.postEngagedUsers, metrics.postImpressions));
			// reactions is indexed by the Reactions value, and each slot pairs the reaction with
			// its count.
			Assert.Equal(new KeyValuePair<Reactions, int>(Reactions.love, 3), metrics.reactions[(int)Reactions.love]);

			// Slips: a failed request for the second page threw instead of giving -1 and null.
			WebRequest.RegisterPrefix("https://graph.facebook.com/v3.1/" + page + "/posts", new Dropped());
			Assert.Equal(-1, new AnalyticsFacebookController().TotalPosts(instance));
			Assert.Null(controller.GetPosts(first.paging.next));
		}

		[Fact]
		public async Task Twitter_CountsTheAccountsTweetsAndTheEngagementOfThoseTheAppSent()
		{
			TwitterService.AddAccount("tw-token", "tw-secret");
			long sent = TwitterService.PostTweet("tw-token", "from the app");
			// Three tweets are posted, one of them a reply; TotalPosts counts all three while
			// GetTweets returns two, leaving the reply out.
			long reply = TwitterService.PostTweet("tw-token", "a reply", isReply: true);
			long byHand = TwitterService.PostTweet("tw-token", "by hand");
			TwitterService.Engage(sent, 2, 5);
			// The hand-sent tweet's large engagement is not in the history, so it must not enter
			// the total.
			TwitterService.Engage(byHand, 100, 100);
			var instance = new AuthenticationInstance { TwitterUserCradentials = new TwitterCredentials("ck", "cs", "tw-token", "tw-secret") };
			// Only the first entry links a status, ending in the sent tweet's id; the "failed"
			// entry links none, so engagement is 2 + 5 = 7 from the sent tweet alone.
			var history = new[] { new JS_PostHistory { postToTwitter = "https://twitter.com/u/status/" + sent }, new JS_PostHistory { postToTwitter = "failed" } };
			var controller = new AnalyticsTwitterController();

			Assert.Equal(3, controller.TotalPosts(instance));
			Assert.Equal(7, await controller.TotalEngagment(instance, history));
			Assert.Equal(2, (await controller.GetTweets(instance)).Count);
			// Of the two tweets after sent, only the hand-sent one is returned, since the reply is
			// left out as in GetTweets.
			Assert.Single(await controller.GetTweetsSince(sent, instance));
		}
	}
}
