/*
 * Holds an account's recurrence type and optional start time, and serializes itself with
 * Newtonsoft.Json for the api/AccountRecurrence route, which is also used for reading.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class AccountRecurrenceModel : IPostable
    {
        public int id { get; set; }
        public int RecurenceType { get; set; }
        /// <summary>
        /// A null StartTime is written into the JSON as null.
        /// </summary>
        public Nullable<DateTime> StartTime { get; set; }

        public string PostApiRefrence => "api/AccountRecurrence";
        public static string GetApiRefrence => "api/AccountRecurrence";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
