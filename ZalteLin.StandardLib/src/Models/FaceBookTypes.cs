namespace ZalteLin.StandardLib.Models
{

    public static class FaceBookTypes
    {
        #region FACEBOOK_URLS

        /// <summary>
        /// Format templates whose placeholders are filled with string.Format in the order they
        /// appear in the query.
        /// </summary>
        public const string facebookOAuthRequestURl = "https://www.facebook.com/v3.1/dialog/oauth?client_id={0}&redirect_uri={1}&state={2}&scope={3}&response_type={4}";
        public const string facebookOAuthRefreshURL = "https://graph.facebook.com/v3.1/oauth/access_token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}";
        public const string facebookOAuthTokenCheck = "https://graph.facebook.com/debug_token?input_token={0}&access_token={1}";

        /// <summary>
        /// Commas are already URL-encoded as %2C, so insert this into the scope slot without
        /// encoding it again.
        /// </summary>
        public const string facebookScope = "manage_pages%2Cpublish_pages%2Cuser_posts%2Cpublish_to_groups%2Cemail";
        /// <summary>
        /// Asks for an authorization code, which is later passed in the code slot of the refresh
        /// URL.
        /// </summary>
        public const string facebookResponceType = "code";

        #endregion

        #region USER_DATA_TYPES

        /// <summary>
        /// Build as RequestURL + fields + AcccessToken + token, e.g. RequestURL + UserDetails +
        /// AcccessToken + token.
        /// </summary>
        public const string RequestURL = "https://graph.facebook.com/v3.1/me?fields=";
        public const string AcccessToken = "&access_token=";

        public const string Name = "name";
        public const string UserDetails = "id,first_name,last_name,email";
        /// <summary>
        /// Contains literal braces for field expansion, so never use it as a string.Format format
        /// string.
        /// </summary>
        public const string DefaultPostsRequest = "posts{type,link,message,shares,id,permalink_url}";
        public const string PagesRequest = "accounts{access_token,name,tasks,id}";

        public const string TotalPageLikes = "insights.metric(page_fans)";
        public const string TotalPageViews = "insights.metric(page_views_total)";
        public const string PageImpressions = "insights.metric(page_impressions)";
        public const string PageEngagment = "insights.metric(page_engaged_users)";

        #endregion

        #region POST_DATA

        /// <summary>
        /// {0} is the id of the node whose metrics are requested.
        /// </summary>
        public const string PostStatistics = "https://graph.facebook.com/v3.1/{0}/insights/post_reactions_by_type_total,post_impressions,post_clicks,post_engaged_users";

        /// <summary>
        /// Posts a status to facebook, can be picture text or video. To post, you will need the following string only attached before you want to build your object: "message={message}"
        /// </summary>
        public const string PostToFeed = "https://graph.facebook.com/v3.1/feed?";
        /// <summary>
        /// Query fragments appended after the trailing ? of PostToFeed or PostToPhotos and joined
        /// with &amp;.
        /// </summary>
        public const string PostMessage = "message={0}";
        public const string PostLinkDefault = "link={0}&name={1}&description={2}";

        /// <summary>
        /// Post a status to facebook, can be a picture, post or message.
        /// </summary>
        public const string PostToPhotos = "https://graph.facebook.com/v3.1/me/photos?";

        #endregion

        #region PHOTO_POST_DATA

        /// <summary>
        /// Post a photo
        /// </summary>
        public const string PostPhotoDefault = "url={0}&caption={1}&published=true";

        #endregion
    }
}
