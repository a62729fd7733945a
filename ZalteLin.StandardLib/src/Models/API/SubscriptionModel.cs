using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;
using System.Collections.Generic;

namespace ZalteLin.StandardLib.Models.API
{
    public class SubscriptionModel:IPostable
    {
        /// <summary>
        /// The Subscription Id assigned by google. Can be used to get more reliable status from Google Servers accessed from server
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Token supplied by Play Billing Library
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// Skr or Subs identify what type is active as these are labeled as Inapp, Subs and SKRs
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// Kept as a settable auto property so the JSON reader can fill it.
        /// </summary>
        public bool renewing
        {
            get; set;
        }

        public DateTime startTime { get; set; }

        /// <summary>
        /// Reading this throws, so any code that posts through IPostable must not be handed this
        /// model.
        /// </summary>
        public string PostApiRefrence => throw new NotSupportedException("Subscription Model can not be posted");

        public static string GetApiRefrence => "api/AccountSubscriptions/GetSubscriptions";

        /// <summary>
        /// Without JsonIgnore on PostApiRefrence, the serializer reads it and gets the throw; this
        /// may fail unless that is handled.
        /// </summary>
        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class SubscriptionModelSort : IComparer<SubscriptionModel>
    {
        /// <summary>
        /// Sorts oldest start time first; a null entry throws.
        /// </summary>
        public int Compare(SubscriptionModel x, SubscriptionModel y)
        {
            return x.startTime.CompareTo(y.startTime);
        }
    }
}
