/*
 * Wraps the library's REST calls to its server: a reachability check plus GET, POST, PUT and
 * DELETE methods. Each request method builds its URL from Utils.ServerURL and an API path, and
 * marks any body as JSON. All request methods except the reachability check take a bearer token
 * from an AuthenticationInstance and share one pattern: up to attempts tries, a fresh HttpClient
 * per try, and a status ladder that splits "Invalid Authority" replies, other 400/500 replies
 * reported through App Center Crashes, and remaining failures. Only a thrown exception starts
 * another try; any HTTP reply, good or bad, ends the call. Failures reach callers as false, null
 * or default(T), not as exceptions.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using ZalteLin.StandardLib.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ZalteLin.StandardLib.Controllers
{
    /// <summary>
    /// Holds no fields; each call builds its own client and request, so calls share nothing but
    /// Utils.ServerURL and the token read from the instance passed in.
    /// </summary>
    public static class DatabaseController
    {
        /// <summary>
        /// Checks if the mobile aplication servers are avalible to process requests in the database;
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> CheckDatabaseConnection()
        {
            // Any exception, such as a connection failure, gives false instead of propagating;
            // this check makes a single try and sends no auth header.
            try
            {
                using HttpClient request = new HttpClient();
                // The path is appended to Utils.ServerURL with no separator, so the base must end
                // in a slash for the request to reach api/values/5.
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, Utils.ServerURL + "api/values/5");
                using HttpResponseMessage response = await request.SendAsync(message);
                // The status code is not checked: only a body that is exactly "Pong" counts as
                // reachable, so an error page, an empty 200 reply or "pong" in lower case all give
                // false.
                if (await response.Content.ReadAsStringAsync() == "Pong")
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            // Reached when the server answered with any body other than "Pong".
            return false;
        }

        #region GET_USER_DATA

        /// <summary>
        /// Fetchs a array of entrys based on the generic type, from the specified api refrence, returns null if fails
        /// </summary>
        /// <typeparam name="T">The data type of the returned user entrys</typeparam>
        /// <param name="apiRefrence">The Api Refrence to fetch the data from</param>
        /// <returns></returns>
        public static async Task<T[]> FetchUserEntry<T>(string apiRefrence, AuthenticationInstance instance, int attempts = 5) where T : IPostable
        {
            // attempts bounds the number of tries; with 0 or less no request is sent and null is
            // returned. Only exceptions lead to another try, because every reply path inside the
            // loop returns.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    // The token comes from instance.SynolioTokenResponce, so a null instance or
                    // token response throws here; the catch below turns that into another try, and
                    // null once attempts run out.
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, Utils.ServerURL + apiRefrence);
                    // Any HTTP status comes back as a response here; only transport-level problems
                    // throw.
                    HttpResponseMessage response = await request.SendAsync(message);
                    // The body is read before the status check because both the error logs and the
                    // deserializer use it.
                    string content = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        // Only 400 and 500 get the detailed split; other failing codes, such as
                        // 401 or 404, fall to the console-only branch.
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            // A body containing "Invalid Authority" is treated as a rejected
                            // token: it is logged to the console only, not sent as a crash report,
                            // and null is returned instead of retrying with the same token.
                            if (content.Contains("Invalid Authority"))
                            {
                                Console.Write("FetchUserEntry:Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth expire: " + instance.SynolioTokenResponce.expireTime + " Accessing API: " + apiRefrence);
                                return null;
                            }
                            // Any other 400/500 is recorded in App Center as a handled error
                            // carrying status, user name, path and server reply, then the call
                            // ends with null.
                            Crashes.TrackError(new Exception("FetchUserEntry:Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            // Other failing codes are only written to the console, with no crash
                            // report.
                            Console.Write("FetchUserEntry:Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // Success deserializes the body as a JSON array of T; "[]" gives an empty
                        // array while "null" gives null, which the caller cannot tell apart from a
                        // failure. Malformed JSON throws, is caught below and triggers another
                        // try.
                        return JsonConvert.DeserializeObject<T[]>(content);
                    }
                }
                catch (Exception e)
                {
                    // The exception text is written without a newline and the loop continues with
                    // the next try.
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        #endregion

        #region GET_BLOCKS_PERSONAL

        /// <summary>
        /// Fetchs a single entry based on the generic type, from the specified api refrence and optional id, returns the default value if fails
        /// </summary>
        /// <typeparam name="T">The data type of the returned entry</typeparam>
        /// <param name="apiRefrence">The Api Refrence to fetch the data from</param>
        /// <returns></returns>
        public static async Task<T> FetchEntry<T>(string apiRefrence, int? id, AuthenticationInstance instance, int attempts = 5) where T : IPostable
        {
            // Same retry rule as FetchUserEntry: only thrown exceptions, JSON parse errors
            // included, start another try.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    HttpRequestMessage message;
                    // A non-null id becomes a trailing path segment: apiRefrence "api/x" with id 7
                    // requests ServerURL + "api/x/7"; a null id requests apiRefrence unchanged.
                    if (id != null)
                        message = new HttpRequestMessage(HttpMethod.Get, Utils.ServerURL + apiRefrence + "/" + id.ToString());
                    else
                        message = new HttpRequestMessage(HttpMethod.Get, Utils.ServerURL + apiRefrence);
                    HttpResponseMessage response = await request.SendAsync(message);
                    // Read up front so both the failure logs and the deserializer can use it.
                    string content = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        // 404 means no such entry and returns default(T) without any logging,
                        // unlike the other failures.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                            return default(T);
                        else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            // The same "Invalid Authority" test as the array fetch; the logged
                            // message carries the id so single-entry failures can be told apart.
                            if (content.Contains("Invalid Authority"))
                            {
                                Console.Write("FetchEntry " + id + ":Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth expire: " + instance.SynolioTokenResponce.expireTime + " Accessing API: " + apiRefrence);
                                return default(T);
                            }
                            Crashes.TrackError(new Exception("FetchEntry " + id + ":Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Return: " + content));
                            return default(T);
                        }
                        else
                        {
                            // Codes other than 400, 404 and 500 are only written to the console.
                            Console.Write("FetchEntry " + id + ":Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Return: " + content);
                            return default(T);
                        }
                    }
                    else
                    {
                        // Deserializes a single object, not an array; for failures default(T) is
                        // null when T is a reference type, but a caller with a struct T gets a
                        // zero-valued struct instead.
                        return JsonConvert.DeserializeObject<T>(content);
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return default(T);
        }

        #endregion

        #region  POST_ENTRY

        /// <summary>
        /// Post an interface to the server, returns the server responce or null if fails
        /// </summary>
        /// <typeparam name="T">The data type to post</typeparam>
        /// <param name="entry">The data to post</param>
        /// <param name="postApiOveride">The api refrence used instead of the entry's own, if set</param>
        /// <returns></returns>
        public static async Task<string> PostEntry<T>(T entry, AuthenticationInstance instance, int attempts = 5, string postApiOveride = null) where T : IPostable
        {
            // Same loop and exception retry as the fetch methods; each try calls ToPost() again to
            // build the body.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    // The null-conditional on instance means a null instance gives a null token
                    // parameter instead of throwing at this point; a non-null instance with a null
                    // token response still throws.
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance?.SynolioTokenResponce.access_token);
                    using HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, Utils.ServerURL + (postApiOveride == null ? entry.PostApiRefrence : postApiOveride));
                    // The URL above uses postApiOveride when it is non-null, otherwise the entry's
                    // own PostApiRefrence; the body is whatever the entry's ToPost() returns.
                    message.Content = new StringContent(entry.ToPost());
                    // Replaces StringContent's default text/plain type so the body is sent as
                    // application/json.
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    using HttpResponseMessage response = await request.SendAsync(message);
                    // The reply body is needed both for the "Invalid Authority" test and as the
                    // success return value.
                    string content = await response.Content.ReadAsStringAsync();

                    // Unlike the other request methods, this overload writes nothing to the
                    // console on failure: the "Invalid Authority" case and codes other than
                    // 400/500 return null silently, and only the remaining 400/500 replies are
                    // reported.
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                return null;
                            }
                            // The report calls ToPost() again to include the submitted data and
                            // reads the user name through ?. on instance, so building it does not
                            // throw when instance is null.
                            Crashes.TrackError(new Exception("PostEntry: Error: " + response.StatusCode + " User :" + instance?.SynolioTokenResponce.userName + " Api Ref: " + (postApiOveride ?? entry.PostApiRefrence) + " Object Data: " + entry.ToPost() + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // On success the raw reply body is returned unparsed, for the caller to
                        // interpret.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        /// <summary>
        /// Post a JSON string to the server, returns the server responce or null if fails
        /// </summary>
        /// <param name="entry">The data to post</param>
        /// <param name="postApi">The api refrence used to post the data</param>
        /// <returns></returns>
        public static async Task<string> PostEntry(string entry, string postApi, AuthenticationInstance instance, int attempts = 5)
        {
            // Same flow as the generic PostEntry, but for a JSON string the caller has already
            // built and a required postApi path; this overload reads instance directly and logs
            // every failure.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    // Here instance is dereferenced without ?., so a null instance throws inside
                    // the try, which the catch turns into another try.
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, Utils.ServerURL + postApi);
                    // entry is sent verbatim; nothing here checks that it is valid JSON.
                    message.Content = new StringContent(entry);
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // Any HTTP status arrives as a response; only transport errors throw and reach
                    // the catch.
                    HttpResponseMessage response = await request.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                // The console line records the token's expireTime and the posted
                                // data, so a rejected token can be matched to the payload.
                                Console.Write("PostEntry: Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth expire: " + instance.SynolioTokenResponce.expireTime + " Object Data: " + entry + " Accessing API: " + postApi);
                                return null;
                            }
                            // Recorded in App Center with the posted JSON and the reply, then null
                            // is returned.
                            Crashes.TrackError(new Exception("PostEntry: Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + postApi + " Object Data: " + entry + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            // Codes outside 400 and 500 are only written to the console.
                            Console.Write("PostEntry: Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + postApi + " Object Data: " + entry + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // The raw reply is handed back, possibly empty.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        #endregion

        #region PUT_ENTRY

        /// <summary>
        /// Updated an entry in the database
        /// </summary>
        /// <typeparam name="T">The type of object</typeparam>
        /// <param name="entry">The object you want to update</param>
        /// <param name="id">The id refrence you are updating</param>
        /// <returns></returns>
        public static async Task<string> PutEntry<T>(T entry, int id, AuthenticationInstance instance, int attempts = 5) where T : IPostable
        {
            // The target is the entry's PostApiRefrence plus "/" and id, so path "api/x" with id
            // 12 gives "api/x/12"; the same path property is used by PostEntry, with the id
            // segment marking which record to update.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, Utils.ServerURL + entry.PostApiRefrence + "/" + id.ToString());
                    // The full object is serialized again for each try.
                    message.Content = new StringContent(entry.ToPost());
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await request.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    // Any 2xx code, 204 No Content included, takes the success branch, where the
                    // returned string is the body read above and is empty when the server sends
                    // none.
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        // 404 returns null with no log, so to the caller a missing id looks like
                        // any other failure.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                            return null;
                        else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                // The console line carries the id, the serialized entry and the
                                // token's expireTime.
                                Console.Write("PutEntry " + id + ": Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth expire: " + instance.SynolioTokenResponce.expireTime + " Object Data: " + entry.ToPost() + " Accessing API: " + entry.PostApiRefrence);
                                return null;
                            }
                            // The crash report serializes the entry once more to include its data.
                            Crashes.TrackError(new Exception("PutEntry " + id + ": Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + entry.PostApiRefrence + " Object Data: " + entry.ToPost() + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            Console.Write("PutEntry " + id + ": Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + entry.PostApiRefrence + " Object Data: " + entry.ToPost() + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // A non-null return, even an empty string, means the server accepted the
                        // update.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        /// <summary>
        /// Updated an entry in the database
        /// </summary>
        /// <param name="entry">The JSON data you want to update</param>
        /// <param name="id">The id refrence you are updating</param>
        /// <param name="apiRef">The api refrence used to update the data</param>
        /// <returns></returns>
        public static async Task<string> PutEntry(string entry, int id, string apiRef, AuthenticationInstance instance, int attempts = 5)
        {
            // String-based twin of the generic PutEntry: the caller supplies both the JSON and the
            // API path, and id is appended after a slash.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    // E.g. apiRef "api/x" with id 4 sends PUT to ServerURL + "api/x/4".
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, Utils.ServerURL + apiRef + "/" + id.ToString());
                    // entry is sent as given, marked as JSON by the next line.
                    message.Content = new StringContent(entry);
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await request.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        // As in the generic overload, 404 returns null quietly.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                            return null;
                        else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                Console.Write("PutEntry " + id + ": Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth expire: " + instance.SynolioTokenResponce.expireTime + " Object Data: " + entry + " Accessing API: " + apiRef);
                                return null;
                            }
                            // Other 400/500 replies are recorded in App Center with the id, path,
                            // sent JSON and reply.
                            Crashes.TrackError(new Exception("PutEntry " + id + ": Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRef + " Object Data: " + entry + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            Console.Write("PutEntry " + id + ": Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRef + " Object Data: " + entry + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // Any 2xx reply returns its body, which may be empty.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        #endregion

        #region DELETE_ENTRY_USER

        /// <summary>
        /// Deletes a entry from the user and oculd have a ID input, if nul, then does not add the ID to the end of the Api
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="apiRefrence"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task<string> DeleteEntry(string entry, string apiRefrence, int? id, AuthenticationInstance instance, int attempts = 5)
        {
            // This overload sends entry as a JSON body with the DELETE request; the other two
            // delete overloads send no body.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    // A null instance gives a null token parameter here rather than throwing.
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance?.SynolioTokenResponce.access_token);
                    HttpRequestMessage message;
                    // With an id the path gets "/" and the id, e.g. "api/x" and 9 give "api/x/9";
                    // with a null id the path is used as given.
                    if (id != null)
                        message = new HttpRequestMessage(HttpMethod.Delete, Utils.ServerURL + apiRefrence + "/" + id.ToString());
                    else
                        message = new HttpRequestMessage(HttpMethod.Delete, Utils.ServerURL + apiRefrence);
                    // The body is attached after either URL form has been chosen, so both forms
                    // carry it.
                    message.Content = new StringContent(entry);
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await request.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    // Success is any 2xx code, 204 included; the returned body is whatever the
                    // server replied, possibly empty.
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                // The console line includes the JSON body sent with the delete and
                                // the token's expireTime.
                                Console.Write("DeleteEntry " + id + " :Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth exspire: " + instance.SynolioTokenResponce.expireTime + " Object Data: " + entry + " Accessing API: " + apiRefrence);
                                return null;
                            }
                            // Recorded in App Center with the id, path, sent body and reply.
                            Crashes.TrackError(new Exception("DeleteEntry " + id + " :Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Object Data: " + entry + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            // Other failing codes are only written to the console.
                            Console.Write("DeleteEntry " + id + " :Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Object Data: " + entry + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // A non-null return is the only sign the delete went through.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        /// <summary>
        /// Deletes a entry from the database by its ID, using the entry's own api refrence
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task<string> DeleteEntry<T>(T entry, int id, AuthenticationInstance instance, int attempts = 5) where T : IPostable
        {
            // Deletes by id under the entry's PostApiRefrence with no request body; the entry's
            // data appears only in the log messages.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    // E.g. PostApiRefrence "api/x" and id 3 send DELETE to ServerURL + "api/x/3".
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Delete, Utils.ServerURL + entry.PostApiRefrence + "/" + id.ToString());
                    HttpResponseMessage response = await request.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    // 204 No Content counts as success like any other 2xx code.
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                // ToPost() is called here only to put the entry's data in the log
                                // line.
                                Console.Write("DeleteEntry " + id + " :Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth exspire: " + instance.SynolioTokenResponce.expireTime + " Object Data: " + entry.ToPost() + " Accessing API: " + entry.PostApiRefrence);
                                return null;
                            }
                            // Recorded in App Center with the id, the path and the serialized
                            // entry.
                            Crashes.TrackError(new Exception("DeleteEntry " + id + " :Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + entry.PostApiRefrence + " Object Data: " + entry.ToPost() + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            Console.Write("DeleteEntry " + id + " :Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + entry.PostApiRefrence + " Object Data: " + entry.ToPost() + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // Returns the reply body, empty for a 204.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        /// <summary>
        /// Deletes a entry from the database even if it has no ID
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="ApiRefrence">The api refrence of the entry you want to delete</param>
        /// <returns></returns>
        public static async Task<string> DeleteEntry<T>(string ApiRefrence, AuthenticationInstance instance, int attempts = 5) where T : IPostable
        {
            // The caller passes the full path, any id included, and it is requested unchanged; no
            // body is sent.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Delete, Utils.ServerURL + ApiRefrence);

                    HttpResponseMessage response = await request.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    // Any 2xx code, 204 included, counts as success.
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (content.Contains("Invalid Authority"))
                            {
                                // Log messages name the path instead of an id or object data,
                                // since this overload has neither.
                                Console.Write("DeleteEntry " + ApiRefrence + " :Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth exspire: " + instance.SynolioTokenResponce.expireTime);
                                return null;
                            }
                            // The crash report carries the path, status, user name and reply.
                            Crashes.TrackError(new Exception("DeleteEntry " + ApiRefrence + " :Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Return: " + content));
                            return null;
                        }
                        else
                        {
                            Console.Write("DeleteEntry " + ApiRefrence + " :Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Return: " + content);
                            return null;
                        }
                    }
                    else
                    {
                        // Returns the reply body, possibly empty.
                        return content;
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    continue;
                }
            }
            // Reached only when every try threw.
            return null;
        }

        #endregion

        #region GET_FILE_IMAGE

        /// <summary>
        /// Fetchs the raw string returned by the given Api Refrence, optionally sending JSON content. Returns null if fails
        /// </summary>
        /// <param name="apiRefrence"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static async Task<string> FetchNonTypedData(string apiRefrence, string content, AuthenticationInstance instance, int attempts = 5)
        {
            // Returns the reply as a plain string for the caller to parse, with the same retry and
            // logging rules as the typed fetches.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using HttpClient request = new HttpClient();
                    request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance.SynolioTokenResponce.access_token);
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, Utils.ServerURL + apiRefrence);
                    // A non-null content adds a JSON body to the GET; with null the request
                    // carries no body.
                    if (content != null)
                    {
                        message.Content = new StringContent(content);
                        message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    }
                    HttpResponseMessage response = await request.SendAsync(message);
                    // Named returnContent because content already holds the request body.
                    string returnContent = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        // Same "Invalid Authority" split as the other methods; 404 gets no special
                        // case here and falls to the console-only branch.
                        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (returnContent.Contains("Invalid Authority"))
                            {
                                Console.Write("FetchNonTypedData:Bad Auth User: " + instance.SynolioTokenResponce.userName + "Auth expire: " + instance.SynolioTokenResponce.expireTime + " Accessing API: " + apiRefrence);
                                return null;
                            }
                            // The report includes the sent content as well as the reply.
                            Crashes.TrackError(new Exception("FetchNonTypedData:Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Content: " + content + " Return: " + returnContent));
                            return null;
                        }
                        else
                        {
                            Console.Write("FetchNonTypedData:Error: " + response.StatusCode + " User :" + instance.SynolioTokenResponce.userName + " Api Ref: " + apiRefrence + " Content: " + content + " Return: " + returnContent);
                            return null;
                        }
                    }
                    else
                    {
                        // The raw body is returned without any deserialization.
                        return returnContent;
                    }
                }
                catch (Exception e)
                {
                    // Logged, then the next try starts; after the last one the method returns
                    // null.
                    Console.Write(e.ToString());
                    continue;
                }
            }
            return null;
        }

        #endregion

        #region PUT_ENTRY_FILE_UPLOAD

        /// <summary>
        /// Gives a buffer for the next chunk when bytesLeft bytes remain, capped at 1024: with 2500
        /// bytes left, successive calls as the count drops give 1024, 1024, then 452 bytes.
        /// </summary>
        private static byte[] SetByteArray(long bytesLeft)
        {
            // Zero gives an empty array; a negative bytesLeft makes the array creation throw an
            // OverflowException.
            if (bytesLeft >= 1024)
                return new byte[1024];
            else
                return new byte[bytesLeft];
        }

        #endregion
    }
}
