/*
 * Reads a Facebook page's posts and insight metrics from the Graph API with the page's OAuth
 * token. Each method builds a request URL, passes it to Utils.CreateWebRequest, treats a null
 * reply as failure and deserializes the JSON with Newtonsoft into the FacebookDataModels types.
 * Counting methods report failure as -1, the others as null. TotalPosts keeps the posts it
 * gathered in FacebookPosts and reuses them on a later call while the first post returned is
 * unchanged. GetPosts returns one page, and that page's paging link can be passed to the string
 * overload to read the next page.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using static ZalteLin.StandardLib.Models.FacebookDataModels;
using System;
using System.Collections.Generic;

namespace ZalteLin.StandardLib.Controllers
{
    public class AnalyticsFacebookController : IAnalytics
    {
        /// <summary>
        /// Null until TotalPosts first runs, and then it holds every post page that was read; null
        /// again after a page fails, so a partial list is not taken for the whole.
        /// </summary>
        public List<Post> FacebookPosts { get; private set; } = null;

        public bool PostsFullyPopulated { get; private set; } = false;

        /// <summary>
        /// Gets the posts embedded in the page query, then follows each paging.next link and
        /// appends every page to FacebookPosts, returning how many were gathered. Returns -1 when
        /// the first reply is null or has no posts object, or when a later page fails.
        /// </summary>
        public int TotalPosts(AuthenticationInstance authenticationInstance)
        {
            string postsResponce = Utils.CreateWebRequest("https://graph.facebook.com/v3.1/me?fields=posts{type,link,message,shares,id,permalink_url}&access_token=" + authenticationInstance.FacebookPage.oauthToken);
            if (postsResponce == null)
                return -1;

            InsitePostsData insitePostsData = JsonConvert.DeserializeObject<InsitePostsData>(postsResponce);
            if (insitePostsData.posts == null)
                return -1;

            // If the first post returned has the same id as the first cached one, the cached list
            // is taken as current. With 57 cached posts and an unchanged first id, 57 is returned
            // after one request and no paging.
            if (FacebookPosts != null && insitePostsData.posts.data != null && insitePostsData.posts.data[0].id == FacebookPosts[0].id)
                return FacebookPosts.Count;

            // The list is emptied before refilling so posts from an earlier call are not counted
            // again.
            if (FacebookPosts == null)
                FacebookPosts = new List<Post>();
            else
                FacebookPosts.Clear();

            if(insitePostsData.posts.data!=null)
                FacebookPosts.AddRange(insitePostsData.posts.data);

            // On the first reply the paging link sits inside the posts object; a null next marks
            // the last page and ends the loop.
            string next = insitePostsData.posts.paging.next;

            while (next != null)
            {

                postsResponce = Utils.CreateWebRequest(next);
                if (postsResponce == null)
                {
                    FacebookPosts = null;
                    return -1;
                }

                // Pages reached through paging links are bare PostsData, not wrapped in a posts
                // field as the first reply is.
                PostsData postsData = JsonConvert.DeserializeObject<PostsData>(postsResponce);
                // A page with no data stops paging and returns the count gathered so far.
                if (postsData.data != null)
                    FacebookPosts.AddRange(postsData.data);
                else
                    return FacebookPosts.Count;

                next = postsData.paging.next;
            }

            return FacebookPosts.Count;
        }

        /// <summary>
        /// Returns the first value of the first series of the page_impressions insight, or -1 when
        /// the request fails or the reply has no insights.
        /// </summary>
        public int TotalImpressions(AuthenticationInstance authenticationInstance)
        {
            string metricResponce = Utils.CreateWebRequest("https://graph.facebook.com/v3.1/me?fields=insights.metric(page_impressions)&access_token=" + authenticationInstance.FacebookPage.oauthToken);
            if (metricResponce == null)
                return -1;

            InsitePageMetricData insitePageMetricData = JsonConvert.DeserializeObject<InsitePageMetricData>(metricResponce);
            if (insitePageMetricData.insights != null)
                return insitePageMetricData.insights.data[0].values[0].value;

            return -1;
        }

        /// <summary>
        /// Same steps as TotalImpressions, for the page_engaged_users insight.
        /// </summary>
        public int TotalEngagment(AuthenticationInstance authenticationInstance)
        {
            string metricResponce = Utils.CreateWebRequest("https://graph.facebook.com/v3.1/me?fields=insights.metric(page_engaged_users)&access_token=" + authenticationInstance.FacebookPage.oauthToken);
            if (metricResponce == null)
                return -1;

            InsitePageMetricData insitePageMetricData = JsonConvert.DeserializeObject<InsitePageMetricData>(metricResponce);
            if (insitePageMetricData.insights != null)
                return insitePageMetricData.insights.data[0].values[0].value;

            return -1;
        }

        /// <summary>
        /// Same steps as TotalImpressions, for the page_fans insight.
        /// </summary>
        public int TotalPageLikes(AuthenticationInstance authenticationInstance)
        {
            string metricResponce = Utils.CreateWebRequest("https://graph.facebook.com/v3.1/me?fields=insights.metric(page_fans)&access_token=" + authenticationInstance.FacebookPage.oauthToken);
            if (metricResponce == null)
                return -1;

            InsitePageMetricData insitePageMetricData = JsonConvert.DeserializeObject<InsitePageMetricData>(metricResponce);
            if (insitePageMetricData.insights != null)
                return insitePageMetricData.insights.data[0].values[0].value;

            return -1;
        }

        /// <summary>
        /// Returns the post's clicks, engaged users, impressions and reactions by type, or null when
        /// the request fails.
        /// </summary>
        public FacebookPostMetrics GetPostMetrics(string postId, AuthenticationInstance authenticationInstance)
        {
            // Requests all four post metrics in one call by listing them, comma separated, in the
            // insights path.
            string postsResponce = Utils.CreateWebRequest(
                string.Format("https://graph.facebook.com/v3.1/{0}/insights/" +
                "post_reactions_by_type_total,"+
                "post_impressions," +
                "post_clicks," +
                "post_engaged_users?access_token={1}" , postId.ToString(), authenticationInstance.FacebookPage.oauthToken));
            if (postsResponce == null)
                return null;

            FacebookPostMetricsRaw postInMatics = JsonConvert.DeserializeObject<FacebookPostMetricsRaw>(postsResponce);

            FacebookPostMetrics postMetrics = new FacebookPostMetrics();
            // Metrics are matched by name, so their order in the reply does not matter; any other
            // name leaves the result unchanged.
            foreach (PostMetrics metric in postInMatics.data)
            {
                if (metric.name == "post_clicks")
                    postMetrics.postClicks = metric.values[0].Value;
                else if (metric.name == "post_engaged_users")
                    postMetrics.postEngagedUsers = metric.values[0].Value;
                else if (metric.name == "post_impressions")
                    postMetrics.postImpressions = metric.values[0].Value;
                else if (metric.name == "post_reactions_by_type_total")
                    foreach (KeyValuePair<string, int> reaction in metric.values)
                        if (Enum.TryParse(reaction.Key, out Reactions type))
                            postMetrics.reactions[(int)type] = new KeyValuePair<Reactions, int>(type, reaction.Value);
            }
            return postMetrics;
        }

        /// <summary>
        /// Gets only the first page of posts, or null when the request fails.
        /// </summary>
        public PostsData GetPosts(AuthenticationInstance authenticationInstance)
        {
            // Same query as TotalPosts, but FacebookPosts is left untouched.
            string postsResponce = Utils.CreateWebRequest("https://graph.facebook.com/v3.1/me?fields=posts{type,link,message,shares,id,permalink_url}&access_token=" + authenticationInstance.FacebookPage.oauthToken);
            if (postsResponce == null)
                return null;
            InsitePostsData insitePostsData = JsonConvert.DeserializeObject<InsitePostsData>(postsResponce);
            if (insitePostsData.posts == null)
                return null;

            return insitePostsData.posts;
        }

        /// <summary>
        /// Reads a posts page from a paging address given by Facebook, or null when the request fails.
        /// </summary>
        public PostsData GetPosts(string pagingURL)
        {
            string postsResponce = Utils.CreateWebRequest(pagingURL);
            if (postsResponce == null)
                return null;
            PostsData postsData = JsonConvert.DeserializeObject<PostsData>(postsResponce);
            // A page without data comes back as null, like a failed request, so a caller following
            // paging links can stop on null.
            if (postsData.data == null)
                return null;

            return postsData;
        }
    }
}
