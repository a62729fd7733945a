/*
 * Keeps one user's Facebook user, Facebook page, Google and Twitter credential records and syncs
 * them with a remote API through DatabaseController. UploadCredetials first fills in missing user
 * ids. It then posts records whose id is 0 and puts the others, in the order Twitter, Facebook
 * user, Facebook page, Google, and keeps the ids the server returns. GetCredetials needs
 * SynolioTokenResponce set first. It replaces each requested record with the first one stored and
 * rebuilds the Tweetinvi credentials when a Twitter record comes back. While either call runs,
 * isLoading is true and the four credential properties read as null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tweetinvi;
using Tweetinvi.Models;
using Tweetinvi.Parameters;
using ZalteLin.StandardLib.Models.API;
using Newtonsoft.Json;
using static ZalteLin.StandardLib.Controllers.AuthenticationController;

namespace ZalteLin.StandardLib.Controllers
{
    public class AuthenticationInstance
    {
        /// <summary>
        /// Bit flags that choose which credential kinds a call touches; All is 1|2|4|8 = 15, and a
        /// mix such as FacebookUser | Google gives 5 and selects only those two blocks.
        /// </summary>
        [Flags]
        public enum CredetialReuqest
        {
            None = 0,
            FacebookUser = 1,
            FacebookPage = 2,
            Google = 4,
            Twitter = 8,
            All = 15,
            // The screens' names for every login: only the four bits above are ever read.
            Synolio = All,
            UserType = All,
            AccessTokenAndApi = All,
        }

        private JS_FacebookCredential facebookCredential;
        /// <summary>
        /// The getter hides the value while an upload or fetch is running, so outside readers get
        /// null then; the methods of this class use the backing fields to avoid that.
        /// </summary>
        public JS_FacebookCredential FacebookCredential { get { return isLoading ? null : facebookCredential; } set { facebookCredential = value; } }


        private JS_FacebookPage facebookPage;
        public JS_FacebookPage FacebookPage { get { return isLoading ? null : facebookPage; } set { facebookPage = value; } }


        private JS_GoogleCredential googleCredential;
        public JS_GoogleCredential GoogleCredential { get { return isLoading ? null : googleCredential; } set { googleCredential = value; } }


        private JS_TwitterCredential twitterCredential;
        public JS_TwitterCredential TwitterCredential { get { return isLoading ? null : twitterCredential; } set { twitterCredential = value; } }

        /// <summary>
        /// JsonIgnore keeps the live Tweetinvi objects out of the JSON form of this instance; only
        /// the JS_ records are serialized.
        /// </summary>
        [JsonIgnore]
        protected ITwitterCredentials twitterUserCradentials;
        [JsonIgnore]
        public IAuthenticationContext TwitterContext { get; set; }
        [JsonIgnore]
        public ITwitterCredentials TwitterUserCradentials { get { return twitterUserCradentials; } set { twitterUserCradentials = value; } }

        /// <summary>
        /// Set to true only inside UploadCredetials and GetCredetials, and cleared in their finally
        /// blocks, so it drops back to false even when a call fails.
        /// </summary>
        public bool isLoading { get; private set; }
        public SynolioTokenResponce SynolioTokenResponce { get; set; }

        //constructor
        public AuthenticationInstance() { }


        /// <summary>
        /// Copies the live Twitter access token and secret into the storable record, creating the
        /// record if needed, and fills missing Twitter and Facebook user ids by asking the
        /// services.
        /// </summary>
        private void PrepairForStorage()
        {
            if (twitterUserCradentials != null)
            {
                if (twitterCredential == null)
                {
                    twitterCredential = new JS_TwitterCredential();
                }
                twitterCredential.oauthKey = TwitterUserCradentials.AccessToken;
                twitterCredential.oauthSecret = TwitterUserCradentials.AccessTokenSecret;
                // The Twitter user is looked up only while userId is null, so an id that is
                // already set is never queried again.
                if(twitterCredential.userId == null)
                {
                    twitterCredential.userId = User.GetAuthenticatedUser(TwitterUserCradentials)?.IdStr;
                    if(twitterCredential.userId == null)
                    {
                        // An empty string records that the lookup found nothing; because the check
                        // above tests for null, later calls skip the lookup.
                        twitterCredential.userId = "";
                    }
                }
            }
            if(facebookCredential != null && facebookCredential.userId == null)
            {
                // The Facebook id is looked up only for an existing record whose userId is still
                // null.
                facebookCredential.userId = AuthenticationController.GetUserDetailsFaceBook(this).userId;
            }
        }


        /// <summary>
        /// Runs PrepairForStorage for every kind whatever the flags say, then uploads only the
        /// selected kinds one after another.
        /// </summary>
        public async Task UploadCredetials(CredetialReuqest credetialReuqest = CredetialReuqest.All)
        {
            //fill facebook id if it can
            PrepairForStorage();

            isLoading = true;
            try
            {
                String result;
                //Twitter 
                if (twitterCredential != null && (credetialReuqest & CredetialReuqest.Twitter) != 0)
                {
                    // An id of 0 marks a record the server has not seen; the post reply's id is
                    // kept, so if it returns 42, the next call puts to 42 instead of posting
                    // again.
                    if (twitterCredential.id == 0)
                    {
                        //upload credential to API
                        result = await DatabaseController.PostEntry(twitterCredential, this);
                        var postRes = JsonConvert.DeserializeObject<PostResponce<JS_TwitterCredential>>(result);
                        twitterCredential.id = postRes.id;
                    }
                    else
                    {
                        //update credential to API
                        result = await DatabaseController.PutEntry(twitterCredential, twitterCredential.id, this);
                    }
                    // Any reply that contains the text "error" counts as a failure; the throw
                    // skips every block after this one, so a Twitter failure leaves Facebook and
                    // Google unsent.
                    if (result.Contains("error"))
                    {
                        throw new Exception("db Error, unable to upload Oauth credentails. " + result);
                    }
                }


                //facebook user
                if (facebookCredential != null && (credetialReuqest & CredetialReuqest.FacebookUser) != 0)
                {
                    if (facebookCredential.ID == 0)
                    {
                        //upload credential to API
                        result = await DatabaseController.PostEntry(facebookCredential, this);
                        var postRes = JsonConvert.DeserializeObject<PostResponce<JS_FacebookCredential>>(result);
                        facebookCredential.ID = postRes.id;
                    }
                    else
                    {
                        result = await DatabaseController.PutEntry(facebookCredential, facebookCredential.ID, this);
                    }
                    if (result.Contains("error"))
                    {
                        throw new Exception("db Error, unable to upload Oauth credentails. " + result);
                    }
                }
                //facebook page
                if (facebookPage != null && (credetialReuqest & CredetialReuqest.FacebookPage) != 0)
                {
                    if (facebookPage.ID == 0)
                    {
                        //upload credential to API
                        facebookPage.facebookCredential = facebookCredential.ID;
                        result = await DatabaseController.PostEntry(facebookPage, this);
                        var postRes = JsonConvert.DeserializeObject<PostResponce<JS_FacebookPage>>(result);
                        facebookPage.ID = postRes.id;
                    }
                    else
                    {
                        result = await DatabaseController.PutEntry(facebookPage, facebookPage.ID, this);
                    }
                    if (result.Contains("error"))
                    {
                        throw new Exception("db Error, unable to upload Oauth credentails. " + result);
                    }
                }


                //google
                if (googleCredential != null && (credetialReuqest & CredetialReuqest.Google) != 0)
                {
                    if (googleCredential.id == 0)
                    {
                        //upload credential to API
                        result = await DatabaseController.PostEntry(googleCredential, this);
                        var postRes = JsonConvert.DeserializeObject<PostResponce<JS_GoogleCredential>>(result);
                        googleCredential.id = postRes.id;
                    }
                    else
                    {
                        result = await DatabaseController.PutEntry(googleCredential, googleCredential.id, this);
                    }
                    if (result.Contains("error"))
                    {
                        throw new Exception("db Error, unable to upload Oauth credentails. " + result);
                    }
                }
            }
            catch (Exception)
            {
                // The caller learns of the failure and that the rest was not uploaded.
                throw;
            }
            finally
            {
                // Runs on success and on a rethrown failure, so the credential properties become
                // readable again either way.
                isLoading = false;
            }
        }

        /// <summary>
        /// Overwrites each selected property with the first stored entry of that kind, or null when
        /// there is none, so stale local values are dropped.
        /// </summary>
        public async Task GetCredetials(CredetialReuqest credetialReuqest = CredetialReuqest.All)
        {
            // This is checked before isLoading is set, so throwing here leaves the loading state
            // untouched.
            if (SynolioTokenResponce == null)
            {
                throw new InvalidOperationException("Synolio OAuth is not set");
            }
            isLoading = true;
            // Any exception inside is caught and dropped: the caller sees a normal finish, kinds
            // fetched before the failure keep their new values, and the rest keep their old ones.
            try
            {
                //facebook user
                if ((credetialReuqest & CredetialReuqest.FacebookUser) != 0)
                {
                    // Only index 0 is used; further entries returned for the same user are
                    // ignored.
                    var facebookCredentials = await DatabaseController.FetchUserEntry<JS_FacebookCredential>(JS_FacebookCredential.GetApiRefrence, this);
                    if (facebookCredentials.Length > 0)
                    {
                        FacebookCredential = facebookCredentials[0];
                    }
                    else
                    {
                        FacebookCredential = null;
                    }
                }

                //facebook Page
                if ((credetialReuqest & CredetialReuqest.FacebookPage) != 0)
                {
                    var facebookPages = await DatabaseController.FetchUserEntry<JS_FacebookPage>(JS_FacebookPage.GetApiRefrence, this);
                    if (facebookPages.Length > 0)
                    {
                        FacebookPage = facebookPages[0];
                    }
                    else
                    {
                        FacebookPage = null;
                    }
                }

                //google
                if ((credetialReuqest & CredetialReuqest.Google) != 0)
                {
                    var googleCredentials = await DatabaseController.FetchUserEntry<JS_GoogleCredential>(JS_GoogleCredential.GetApiRefrence, this);
                    if (googleCredentials.Length > 0)
                    {
                        GoogleCredential = googleCredentials[0];
                    }
                    else
                    {
                        GoogleCredential = null;
                    }
                }

                //twitter
                if ((credetialReuqest & CredetialReuqest.Twitter) != 0)
                {
                    var twitterCredentials = await DatabaseController.FetchUserEntry<JS_TwitterCredential>(JS_TwitterCredential.GetApiRefrence, this);
                    if (twitterCredentials.Length > 0)
                    {
                        TwitterCredential = twitterCredentials[0];
                    }
                    else
                    {
                        TwitterCredential = null;
                    }

                    // This reads the field because the TwitterCredential property returns null
                    // while isLoading is true.
                    if (twitterCredential != null)
                    {
                        //run twitter client auth
                        TwitterUserCradentials = await AuthenticationController.CreateTwitterAuth(this);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                isLoading = false;
            }

        }
    }
}
