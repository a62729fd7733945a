/*
 * Reads Twitter figures for the signed-in account through Tweetinvi. The authenticated user is
 * fetched from the instance's credentials by the first method that needs it and then kept, so
 * later calls use that user whatever instance they pass. TotalEngagment fetches the tweets named
 * in the post history once and caches them with their summed favorite and retweet counts.
 * GetCashedTweekts returns that cache, and returns null until TotalEngagment has run. The timeline
 * methods read the user's own tweets without replies or retweets.
 */
using ZalteLin.StandardLib.Interfaces;
using Tweetinvi;
using Tweetinvi.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZalteLin.StandardLib.Models.API;
using System;

namespace ZalteLin.StandardLib.Controllers
{
    public class AnalyticsTwitterController : IAnalytics
    {
        IAuthenticatedUser authenticatedUser;
        /// <summary>
        /// Filled only the first time TotalEngagment runs and never reset, so later calls return
        /// the first totals.
        /// </summary>
        int cashedTotalFavorite;
        int cashedTotalRetweets;
        List<ITweet> cashedTweets;

        public async Task<int> TotalEngagment(AuthenticationInstance instance, JS_PostHistory[] postHistory)
        {
            // The blocking Tweetinvi calls run on a thread-pool thread so the caller can await
            // them.
            return await Task.Run(() => {
                if (authenticatedUser == null)
                    authenticatedUser = User.GetAuthenticatedUser(instance.TwitterUserCradentials);

                if (cashedTweets == null)
                {
                    var tweetIds = new List<long>();
                    foreach (var x in postHistory)
                    {
                        // Each history entry other than null or "failed" is read as a link whose
                        // last path segment is the tweet id, e.g. ".../status/12345" gives 12345.
                        // A segment that is not a number is skipped.
                        if (x.postToTwitter != "failed" && x.postToTwitter != null)
                        {
                            var lastPart = x.postToTwitter.Split('/').Last();
                            if (long.TryParse(lastPart, out long tweetId))
                            {
                                tweetIds.Add(tweetId);
                            }
                        }
                    }
                    cashedTweets = new List<ITweet>(Tweetinvi.Tweet.GetTweets(tweetIds.ToArray()));

                    foreach (var tweet in cashedTweets)
                    {
                        cashedTotalRetweets += tweet.RetweetCount;
                        cashedTotalFavorite += tweet.FavoriteCount;
                    }


                }
                // Engagement is favorites plus retweets: two tweets with 3 and 2 favorites and 1
                // and 0 retweets give 6.
                return cashedTotalFavorite + cashedTotalRetweets;
            });
        }

        public int TotalImpressions(AuthenticationInstance instance)
        {
            throw new NotImplementedException("Awiting Enterprise Request");
        }

        public int TotalPosts(AuthenticationInstance instance)
        {
            if (authenticatedUser == null)
                authenticatedUser = User.GetAuthenticatedUser(instance.TwitterUserCradentials);

            return authenticatedUser.StatusesCount;
        }
        public List<ITweet> GetCashedTweekts()
        {
            return cashedTweets;
        }

        public async Task<List<ITweet>> GetTweets(AuthenticationInstance instance, int amount = 40)
        {
            if (authenticatedUser == null)
                authenticatedUser = User.GetAuthenticatedUser(instance.TwitterUserCradentials);

            var userTimelineParameters = new Tweetinvi.Parameters.UserTimelineParameters
            {
                MaximumNumberOfTweetsToRetrieve = amount,
                ExcludeReplies = true,
                IncludeRTS = false
            };

            return new List<ITweet>(await authenticatedUser.GetUserTimelineAsync(userTimelineParameters));
        }

        /// <summary>
        /// SinceId keeps only tweets with ids greater than startTweetId, up to amount of them.
        /// </summary>
        public async Task<List<ITweet>> GetTweetsSince(long startTweetId, AuthenticationInstance instance, int amount = 40)
        {
            if (authenticatedUser == null)
                authenticatedUser = User.GetAuthenticatedUser(instance.TwitterUserCradentials);

            var userTimelineParameters = new Tweetinvi.Parameters.UserTimelineParameters
            {
                MaximumNumberOfTweetsToRetrieve = amount,
                ExcludeReplies = true,
                IncludeRTS = false,
                SinceId = startTweetId
            };

            return new List<ITweet>(await authenticatedUser.GetUserTimelineAsync(userTimelineParameters));
        }
    }
}
