using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    /// <summary>
    /// This object is <see cref="IPostable"/> object. It is used in other requests to limit data returned
    /// </summary>
    public class TimeFrameModel:IPostable
    {
        /// <summary>
        /// Start time of data
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// End time of data returned
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// NotSupportedException should be cought when using.
        /// This model is used in other posts and is not
        /// created to be used with PostAPI class
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => throw new NotSupportedException("This Strut is only used for in other post requests e.g. post history");

        /// <summary>
        /// Object produced should not be used as a standalone thing
        /// </summary>
        public string ToPost()
        {
            // Gives only the StartTime and EndTime JSON, to be placed inside another request.
            return JsonConvert.SerializeObject(this);
        }
    }
}
