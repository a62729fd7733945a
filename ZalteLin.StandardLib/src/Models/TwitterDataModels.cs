/*
 * Concrete classes behind Tweetinvi's authentication interfaces so Newtonsoft.Json can build them;
 * interface-typed members are hidden from JSON and forward to concrete members stored under the
 * same names.
 */
using Newtonsoft.Json;
using Tweetinvi.Models;

namespace ZalteLin.StandardLib.Models
{
    public class AuthenticationContext : IAuthenticationContext
    {
        public string AuthorizationURL { get; set; }

        /// <summary>
        /// Stored as the concrete type under the name Token; without JsonIgnore on Token below, two
        /// members would claim that name and Newtonsoft would throw.
        /// </summary>
        [JsonProperty(PropertyName = "Token")]
        public AuthenticationToken authenticationToken { get; set; }

        [JsonIgnore]
        public IAuthenticationToken Token => authenticationToken;
        
    }

    public class AuthenticationToken : IAuthenticationToken
    {
        [JsonProperty(PropertyName = "ConsumerCredentials")]
        public ConsumerCredentials consumerCredentials { get; set; }

        /// <summary>
        /// Setting an IConsumerCredentials of another type throws InvalidCastException.
        /// </summary>
        [JsonIgnore]
        public IConsumerCredentials ConsumerCredentials { get => consumerCredentials; set => consumerCredentials = (ConsumerCredentials)value; }

        public string ConsumerKey { get; }
        public string ConsumerSecret { get; }
        public string AuthorizationKey { get; set; }
        public string AuthorizationSecret { get; set; }
        public string VerifierCode { get; set; }
        public string AuthorizationUniqueIdentifier { get; set; }
    }

    public class ConsumerCredentials : IConsumerCredentials
    {

        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string ApplicationOnlyBearerToken { get; set; }

        /// <summary>
        /// Any non-null bearer token, even an empty one, counts as set up.
        /// </summary>
        public bool AreSetupForApplicationAuthentication() => ApplicationOnlyBearerToken != null;

        /// <summary>
        /// Copies the three strings into a new instance.
        /// </summary>
        public IConsumerCredentials Clone() => new ConsumerCredentials() { ConsumerKey = this.ConsumerKey, ConsumerSecret = this.ConsumerSecret, ApplicationOnlyBearerToken = this.ApplicationOnlyBearerToken };
    }
}
