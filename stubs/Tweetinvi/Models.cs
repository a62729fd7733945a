// Stand-in for the Tweetinvi 4.x model interfaces (Tweetinvi.Models) and the timeline parameters
// that ZalteLin.StandardLib uses.
using System.Collections.Generic;
using System.Threading.Tasks;
using Tweetinvi.Parameters;

namespace Tweetinvi.Models
{
	public interface IConsumerCredentials
	{
		string ConsumerKey { get; set; }
		string ConsumerSecret { get; set; }
		string ApplicationOnlyBearerToken { get; set; }
		bool AreSetupForApplicationAuthentication();
		IConsumerCredentials Clone();
	}

	public interface ITwitterCredentials : IConsumerCredentials
	{
		string AccessToken { get; set; }
		string AccessTokenSecret { get; set; }
	}

	public interface IAuthenticationToken
	{
		IConsumerCredentials ConsumerCredentials { get; set; }
		string ConsumerKey { get; }
		string ConsumerSecret { get; }
		string AuthorizationKey { get; set; }
		string AuthorizationSecret { get; set; }
		string VerifierCode { get; set; }
		string AuthorizationUniqueIdentifier { get; set; }
	}

	public interface IAuthenticationContext
	{
		string AuthorizationURL { get; set; }
		IAuthenticationToken Token { get; }
	}

	/// <summary>
	/// It has only the retweet and favourite counts, unlike Tweetinvi's ITweet, which also gives
	/// the tweet's id, text and author.
	/// </summary>
	public interface ITweet
	{
		int RetweetCount { get; }
		int FavoriteCount { get; }
	}

	/// <summary>
	/// It has only three members, unlike Tweetinvi's IUser, which also gives the user's screen
	/// name, name and more.
	/// </summary>
	public interface IUser
	{
		string IdStr { get; }
		int StatusesCount { get; }
		Task<IEnumerable<ITweet>> GetUserTimelineAsync(UserTimelineParameters parameters);
	}

	public interface IAuthenticatedUser : IUser
	{
	}

	public class TwitterCredentials : ITwitterCredentials
	{
		public TwitterCredentials(string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret)
		{
			ConsumerKey = consumerKey;
			ConsumerSecret = consumerSecret;
			AccessToken = accessToken;
			AccessTokenSecret = accessTokenSecret;
		}

		public string ConsumerKey { get; set; }
		public string ConsumerSecret { get; set; }
		public string ApplicationOnlyBearerToken { get; set; }
		public string AccessToken { get; set; }
		public string AccessTokenSecret { get; set; }
		public bool AreSetupForApplicationAuthentication() => ApplicationOnlyBearerToken != null;
		public IConsumerCredentials Clone() => new TwitterCredentials(ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret);
	}
}

namespace Tweetinvi.Parameters
{
	public class UserTimelineParameters
	{
		public int MaximumNumberOfTweetsToRetrieve { get; set; } = 40;
		public bool ExcludeReplies { get; set; }
		public bool IncludeRTS { get; set; } = true;
		public long SinceId { get; set; }
	}
}
