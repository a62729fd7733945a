// Stand-in for the Tweetinvi 4.x static API (User, Tweet) and for the Twitter service behind it:
// an in-process store of accounts and their tweets, reached by access token.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tweetinvi.Models;
using Tweetinvi.Parameters;

namespace Tweetinvi
{
	public static class User
	{
		/// <summary>
		/// The account whose access token and secret match, or null (refused) as the library does
		/// when Twitter answers with an error.
		/// </summary>
		public static IAuthenticatedUser GetAuthenticatedUser(ITwitterCredentials credentials = null)
		{
			if (credentials == null)
				return null;
			lock (TwitterService.Lock)
				return TwitterService.Accounts.FirstOrDefault(a => a.AccessToken == credentials.AccessToken && a.AccessTokenSecret == credentials.AccessTokenSecret);
		}
	}

	public static class Tweet
	{
		/// <summary>
		/// Looks up tweets by id; unknown ids are left out.
		/// </summary>
		public static IEnumerable<ITweet> GetTweets(params long[] tweetIds)
		{
			lock (TwitterService.Lock)
				return TwitterService.Accounts.SelectMany(a => a.Tweets).Where(t => tweetIds.Contains(t.Id)).ToList();
		}
	}

	/// <summary>
	/// The Twitter service of the stand-in: accounts are made with AddAccount and tweet with PostTweet.
	/// </summary>
	public static class TwitterService
	{
		internal static readonly object Lock = new object();
		internal static readonly List<Account> Accounts = new List<Account>();
		static long lastId = 1000;

		/// <summary>
		/// Makes an account reachable with that access token pair; returns its user id.
		/// </summary>
		public static string AddAccount(string accessToken, string accessTokenSecret)
		{
			lock (Lock)
			{
				var account = new Account { IdStr = (++lastId).ToString(), AccessToken = accessToken, AccessTokenSecret = accessTokenSecret };
				Accounts.Add(account);
				return account.IdStr;
			}
		}

		/// <summary>
		/// Posts a status for the account with that access token; returns the tweet id.
		/// </summary>
		public static long PostTweet(string accessToken, string text, bool isReply = false, bool isRetweet = false)
		{
			lock (Lock)
			{
				var tweet = new StatusTweet { Id = ++lastId, Text = text, IsReply = isReply, IsRetweet = isRetweet };
				Accounts.First(a => a.AccessToken == accessToken).Tweets.Add(tweet);
				return tweet.Id;
			}
		}

		/// <summary>
		/// Other users retweet and like a tweet.
		/// </summary>
		public static void Engage(long tweetId, int retweets, int favorites)
		{
			lock (Lock)
			{
				var tweet = Accounts.SelectMany(a => a.Tweets).First(t => t.Id == tweetId);
				tweet.RetweetCount += retweets;
				tweet.FavoriteCount += favorites;
			}
		}

		internal class StatusTweet : ITweet
		{
			public long Id;
			public string Text;
			public bool IsReply;
			public bool IsRetweet;
			public int RetweetCount { get; set; }
			public int FavoriteCount { get; set; }
		}

		internal class Account : IAuthenticatedUser
		{
			public string AccessToken;
			public string AccessTokenSecret;
			public readonly List<StatusTweet> Tweets = new List<StatusTweet>();
			public string IdStr { get; set; }

			public int StatusesCount
			{
				get { lock (Lock) return Tweets.Count; }
			}

			/// <summary>
			/// Newest first, as the timeline endpoint answers.
			/// </summary>
			public Task<IEnumerable<ITweet>> GetUserTimelineAsync(UserTimelineParameters parameters)
			{
				lock (Lock)
				{
					IEnumerable<ITweet> timeline = Tweets.AsEnumerable().Reverse()
						.Where(t => t.Id > parameters.SinceId && !(parameters.ExcludeReplies && t.IsReply) && (parameters.IncludeRTS || !t.IsRetweet))
						.Take(parameters.MaximumNumberOfTweetsToRetrieve).ToList();
					return Task.FromResult(timeline);
				}
			}
		}
	}
}
