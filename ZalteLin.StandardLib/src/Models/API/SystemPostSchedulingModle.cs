/*
 * System post with its tag, sector and image links, its schedule and a link record, serialized by
 * ToPost. Identity rests on systemPostID alone: Equals and the == and != operators treat two
 * instances with the same id as equal whatever their other fields.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class SystemPostSchedulingModle:IPostable
    {
        /// <summary>
        /// DefaultValueHandling.Ignore drops only a value equal to its type default, which is null
        /// for these arrays, so an empty array is still written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JS_SystemPostTagLink[] jS_Tags = new JS_SystemPostTagLink[0];
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JS_SystemPostSectorLink[] jS_Sectors = new JS_SystemPostSectorLink[0];
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] jS_SystemImage = new int[0];
        public int systemPostID;
        public PostScheduling postScedulingModel;
        public JS_SystemPostLink systemPostLink;

        /// <summary>
        /// String needed when posting: <see cref="IPostable"/>
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => "api/SystemPostAdmin";
        [JsonIgnore]
        public static string GetAccountApiRefrence => "api/AccountSystemPosts";
        [JsonIgnore]
        public static string PostGetGenericSystemPosts => "api/GenericSystemPosts";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override bool Equals(object obj)
        {
            // Null or an object of another type is never equal; a subclass instance with the same
            // id is equal.
            if(!(obj is SystemPostSchedulingModle))
            {
                return false;
            }
            return systemPostID == (obj as SystemPostSchedulingModle).systemPostID;
        }

        /// <summary>
        /// Two nulls are equal, and one null against an instance is not; only when both are
        /// non-null does the id comparison in Equals run.
        /// </summary>
        public static bool operator ==(SystemPostSchedulingModle p1,
                              SystemPostSchedulingModle p2)
        {
            if (ReferenceEquals(p1, null) && ReferenceEquals(p2, null))
            {
                return true;
            }

            if ((ReferenceEquals(p1, null) && ReferenceEquals(p2, null) == false) ||
                (ReferenceEquals(p1, null) == false && ReferenceEquals(p2, null)))
            {
                return false;
            }
            return p1.Equals(p2);
        }

        /// <summary>
        /// Mirrors ==, giving the opposite answer in each case.
        /// </summary>
        public static bool operator !=(SystemPostSchedulingModle p1,
                                 SystemPostSchedulingModle p2)
        {
            if (ReferenceEquals(p1, null) && ReferenceEquals(p2, null))
            {
                return false;
            }

            if ((ReferenceEquals(p1, null) && ReferenceEquals(p2, null) == false) ||
                (ReferenceEquals(p1, null) == false && ReferenceEquals(p2, null)))
            {
                return true;
            }

            return !p1.Equals(p2);
        }
    }
}
