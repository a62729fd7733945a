/*
 * JSON shapes for Facebook data that Newtonsoft.Json binds by member name: wrapper classes hold
 * page, post and metric lists, each list carries paging cursors and next and previous links, and a
 * few classes adapt the data to the program's display and user interfaces. Fields keep snake_case
 * names because Newtonsoft matches names regardless of case but not across underscores.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;
using System.Collections.Generic;

namespace ZalteLin.StandardLib.Models
{
    public class FacebookDataModels
    {
        /// <summary>
        /// Outer object whose accounts key holds the page list and its paging.
        /// </summary>
        public class InsiteUserPagesData { public UserPagesData accounts; }

        public class UserPagesData
        {
            public List<Page> data;
            public Paging paging;
        }

        public class InsitePostsData { public PostsData posts; }

        public class PostsData
        {
            public List<Post> data;
            public Paging paging;
        }

        /// <summary>
        /// Outer object whose insights key holds the metric list.
        /// </summary>
        public class InsitePageMetricData { public PageMetricData insights; }

        public class PageMetricData
        {
            public List<PageMetric> data;
            public Paging paging;
        }

        public class Post
        {
            public string type { get; set; }
            public string link { get; set; }
            public string message { get; set; }
            public PostShares shares { get; set; }
            public string id { get; set; }
            public string permalink_url { get; set; }
        }

        public class PostShares
        {
            public int count;
        }

        public class Paging
        {
            /// <summary>
            /// next and previous hold the neighbouring page links as strings; cursors carry the
            /// before and after markers.
            /// </summary>
            public FacbookPagingCursors cursors;
            public string next;
            public string previous;
        }

        public class Page : IDisplayable
        {
            /// <summary>
            /// Title returns name and ToString returns Title, so a Page shows as its name wherever
            /// it is displayed or formatted.
            /// </summary>
            public string Title => name;
            public string access_token;
            public string name;
            public List<string> tasks;
            public string id;

            public override string ToString()
            {
                return Title;
            }
        }

        public class PageMetric
        {
            public string name;
            public string period;
            public List<PageMetricValuse> values;
            public string title;
            public string description;
            public string id;
        }

        public class PostMetrics
        {
            public string name;
            public string period;
            /// <summary>
            /// Unlike PageMetric, values bind as key-value pairs, which Newtonsoft reads from
            /// objects with Key and Value properties.
            /// </summary>
            public List<KeyValuePair<string, int>> values;
            public string title;
            public string description;
            public string id;
        }

        public class PageMetricValuse
        {
            public int value;
            public string end_time;
        }

        public class FacbookPagingCursors
        {
            public string before;
            public string after;
        }

        public class PostID
        {
            public string id;
            public string post_id;
        }


        /// <summary>
        /// Maps the snake_case name and id fields onto the IUserData properties; email is set
        /// separately and phoneNumber is always null.
        /// </summary>
        public class UserDetails : IUserData
        {
            public string id;
            public string first_name;
            public string last_name;

            //Important data
            public string firstName => first_name;
            public string lastName => last_name;
            //This doesn'tn exist for facebook, we could use this as the unique identifier but it's better to keep one system to follow the logins
            public string email { get; set; }
            //This doesn't exists providing a phone number, we're keeping this compatible with the interface for now.
            public string phoneNumber => null;
            public string userId => id;
        }


        public class FacebookPostMetricsRaw
        {
            public List<PostMetrics> data;
        }

        public enum Reactions { like, love, wow, haha, sad, angry, thankful }

        public class FacebookPostMetrics
        {
            public int postClicks;
            public int postEngagedUsers;
            public int postImpressions;
            /// <summary>
            /// Sized from the Reactions names, so seven entries, each starting as key like with
            /// count 0 until filled.
            /// </summary>
            public KeyValuePair<Reactions, int>[] reactions = new KeyValuePair<Reactions, int>[Enum.GetNames(typeof(Reactions)).Length];
        }
    }
}
