using Newtonsoft.Json;

namespace ZalteLin.StandardLib.Interfaces
{

    /// <summary>
    /// Tells the server you are posting this info to, and let it convert it for you
    /// </summary>
    public interface IPostable
    {
        /// <summary>
        /// ONLY USED BY DATABASE CONTROLER
        /// The Api Refrence for how to access the database from the server. ONLY USED BY DATABASE CONTROLER
        /// </summary>
        [JsonIgnore]
        string PostApiRefrence { get; }

        /// <summary>
        /// Returns the data coverted into a string to post, in JSON format, ready to be sent to the server.
        /// </summary>
        /// <returns></returns>
        string ToPost();
    }
}
