// Stands in for the app's own server (the one DatabaseController and AuthenticationController call;
// Utils.localDebug = true points them at http://localhost:49204/), including a plain stand-in of the
// Google and Facebook sign-in pages and profile lookups, and of the Graph's pages (FacebookGraph.cs).
// It binds localhost only and keeps its state in a JSON file in the state folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ZalteLin.AppServer
{
	public class ServerState
	{
		public int NextId = 1000;
		public List<Account> Accounts = new List<Account>();
		// Bearer tokens of this server and the sign-in stand-in's provider tokens (Provider set).
		public Dictionary<string, Grant> Tokens = new Dictionary<string, Grant>();
		// Mail the server would have sent (password resets).
		public List<JsonObject> Outbox = new List<JsonObject>();
		// The app's Twitter consumer keys, made on first use.
		public string ConsumerKey;
		public string ConsumerSecret;
	}

	public class Grant
	{
		public int AccountId;
		public DateTime Expires;
		public string Provider;
	}

	public class Account
	{
		public int Id;
		public string Email;
		public string Salt;
		public string Hash;
		public string Provider;
		public string FirstName;
		public string LastName;
		public string PhoneNumber = "";
		public DateTime? SubscriptionExpiry;
		public List<JsonObject> Purchases = new List<JsonObject>();
		public Dictionary<string, List<JsonObject>> Entries = new Dictionary<string, List<JsonObject>>();

		public List<JsonObject> List(string name)
		{
			if (!Entries.TryGetValue(name, out var list))
				Entries[name] = list = new List<JsonObject>();
			return list;
		}
	}

	public class Reply
	{
		public int Status = 200;
		public string Body = "";
		public byte[] Bytes;
		public string ContentType = "application/json; charset=utf-8";
		public string Location;
	}

	public partial class AppServer
	{
		public const int DefaultPort = 49204;
		public const int TokenSeconds = 1209599;
		// What api/AccountSubscriptions/Get answers for an account that never bought: a parsable date in
		// the past in every time zone, which SplashScreenActivivty and SignInActivity read as expired.
		public const string NoSubscription = "2000-01-01T00:00:00Z";
		static readonly JsonSerializerOptions StateOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
		static readonly JsonSerializerOptions ReplyOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly JsonNodeOptions NodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

		readonly object gate = new object();
		readonly HttpListener listener = new HttpListener();
		readonly string statePath;
		public string StateDir { get; }
		public int Port { get; }
		public string BaseUrl { get; }
		public ServerState State { get; private set; }
		bool dirty;

		AppServer(string stateDir, int port)
		{
			StateDir = stateDir;
			Port = port;
			BaseUrl = "http://localhost:" + port + "/";
			Directory.CreateDirectory(Path.Combine(stateDir, "files"));
			statePath = Path.Combine(stateDir, "state.json");
			State = File.Exists(statePath) ? JsonSerializer.Deserialize<ServerState>(File.ReadAllText(statePath), StateOptions) : new ServerState();
			LoadCatalogue();
		}

		public static AppServer Start(string stateDir, int port = DefaultPort)
		{
			var server = new AppServer(stateDir, port);
			server.listener.Prefixes.Add(server.BaseUrl);
			server.listener.Start();
			Task.Run(server.Listen);
			return server;
		}

		public void Stop()
		{
			listener.Close();
		}

		/// <summary>
		/// Records a purchase for the account as if the store had confirmed it (the only way, besides the
		/// app posting api/AccountSubscriptions/Add, that an account gets a subscription). Returns the new expiry.
		/// </summary>
		public DateTime SetPurchase(string email, string productId, string purchaseToken = null)
		{
			lock (gate)
			{
				var account = FindAccount(email) ?? throw new ArgumentException("No account " + email);
				var expiry = AddPurchase(account, productId, purchaseToken ?? NewToken());
				Save();
				return expiry.Value;
			}
		}

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			Reply reply;
			try
			{
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				lock (gate)
				{
					dirty = false;
					try
					{
						reply = Route(context.Request.HttpMethod.ToUpperInvariant(), context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString, body, context.Request.Headers["Authorization"]);
					}
					catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException || e is NullReferenceException || e is ArgumentException)
					{
						reply = Invalid("The request is invalid.");
					}
					if (dirty)
						Save();
				}
			}
			catch (Exception e)
			{
				reply = new Reply { Status = 500, Body = Message("An error has occurred. " + e.Message) };
			}
			try
			{
				var response = context.Response;
				response.StatusCode = reply.Status;
				if (reply.Location != null)
					response.RedirectLocation = reply.Location;
				var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Body ?? "");
				if (bytes.Length > 0)
					response.ContentType = reply.ContentType;
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
			catch (Exception)
			{
			}
		}

		void Save()
		{
			var temp = statePath + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(State, StateOptions));
			File.Move(temp, statePath, true);
		}

		Reply Route(string method, string path, NameValueCollection query, string body, string authorization)
		{
			string route = path.ToLowerInvariant();
			switch (method + " " + route)
			{
				case "GET api/values/5":
					return new Reply { Body = "Pong", ContentType = "text/plain" };
				case "POST token":
					return Token(ParseForm(body));
				case "POST api/account/register":
					return Register(Json(body));
				case "POST api/account/forgotpassword":
					return ForgotPassword(Json(body));
				case "GET api/account/externallogins":
					return ExternalLogins(query["returnUrl"]);
				case "POST facebookurl":
					// Unlike Facebook's own dialog, the address returned leads straight to
					// ExternalLogin, which shows no Facebook page at all.
					return Ok(JsonValue.Create(BaseUrl.TrimEnd('/') + ExternalLoginUrl("Facebook", (string)Json(body)["TrueRedirect"], NewToken())));
				case "GET api/account/externallogin":
					return ExternalLogin(query["provider"], query["redirect_uri"], query["state"]);
				case "GET api/sector":
					return Ok(new JsonArray(sectors.Select(e => e.DeepClone()).ToArray()));
				case "GET api/tag":
					return Ok(new JsonArray(tags.Select(e => e.DeepClone()).ToArray()));
			}
			if (method == "GET" && route.StartsWith("files/"))
				return ServeFile(path.Substring(6));
			if (method == "GET" && route.StartsWith("signin/graph/") && FacebookGraph.Answer(route.Substring(13), query) is Reply graph)
				return graph;
			if (method == "GET" && route.StartsWith("signin/graph/") && route.EndsWith("/me"))
				return GraphMe(query["access_token"]);
			if (method == "GET" && route == "signin/google/oauth2/v2/userinfo")
				return GoogleUserInfo(query["access_token"] ?? authorization?.Replace("Bearer ", ""));
			// Unlike Twitter's authorize page, which waits for the user to approve, this redirects
			// straight back with a fresh random verifier, and the oauth_token is not checked
			// against those that TwitterContext handed out.
			if (method == "GET" && route == "signin/twitter/authorize" && Uri.IsWellFormedUriString(query["oauth_callback"], UriKind.Absolute))
				return new Reply { Status = 302, Location = query["oauth_callback"] + "?oauth_token=" + query["oauth_token"] + "&oauth_verifier=" + NewToken() };
			if (!route.StartsWith("api/"))
				return NotFound();

			var account = Authorize(authorization);
			if (account == null)
				return new Reply { Status = 400, Body = Message("Invalid Authority") };
			return AccountRoute(account, method, route.Split('/'), body) ?? NotFound();
		}

		#region Accounts

		Account FindAccount(string email)
		{
			return State.Accounts.FirstOrDefault(e => string.Equals(e.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		Account Authorize(string authorization)
		{
			if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
				return null;
			if (!State.Tokens.TryGetValue(authorization.Substring(7).Trim(), out var grant) || grant.Provider != null || grant.Expires <= DateTime.UtcNow)
				return null;
			return State.Accounts.FirstOrDefault(e => e.Id == grant.AccountId);
		}

		static string Hash(string password, string salt)
		{
			return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
		}

		static bool PasswordMatches(Account account, string password)
		{
			return account.Hash != null && password != null && CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(account.Hash), Convert.FromBase64String(Hash(password, account.Salt)));
		}

		static void SetPassword(Account account, string password)
		{
			account.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
			account.Hash = Hash(password, account.Salt);
		}

		static string NewToken()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
		}

		string IssueToken(Account account, string provider, out DateTime expires)
		{
			var token = NewToken();
			expires = DateTime.UtcNow.AddSeconds(TokenSeconds);
			State.Tokens[token] = new Grant { AccountId = account.Id, Expires = expires, Provider = provider };
			dirty = true;
			return token;
		}

		Reply Token(NameValueCollection form)
		{
			if (form["grant_type"] != "password")
				return new Reply { Status = 400, Body = "{\"error\":\"unsupported_grant_type\"}" };
			var account = FindAccount(form["username"]);
			if (account == null || !PasswordMatches(account, form["password"]))
				return new Reply { Status = 400, Body = "{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}" };
			var token = IssueToken(account, null, out var expires);
			return Ok(new JsonObject
			{
				["access_token"] = token,
				["token_type"] = "bearer",
				["expires_in"] = TokenSeconds,
				["userName"] = account.Email,
				["expireTime"] = expires.ToString("yyyy-MM-ddTHH:mm:ssZ"),
			});
		}

		/// <summary>
		/// The password rules of the registration and password-change forms, one text per failed rule.
		/// </summary>
		static List<string> PasswordRuleFailures(string password, string verb)
		{
			var failures = new List<string>();
			if (!password.Any(e => !char.IsLetterOrDigit(e)))
				failures.Add("Passwords must " + verb + " at least one non letter or digit character.");
			if (!password.Any(e => e >= '0' && e <= '9'))
				failures.Add("Passwords must " + verb + " at least one digit ('0'-'9').");
			if (!password.Any(e => e >= 'A' && e <= 'Z'))
				failures.Add("Passwords must " + verb + " at least one uppercase ('A'-'Z').");
			if (!password.Any(e => e >= 'a' && e <= 'z'))
				failures.Add("Passwords must " + verb + " at least one lowercase ('a'-'z').");
			return failures;
		}

		Reply Register(JsonNode model)
		{
			string email = (string)model["Email"] ?? "", password = (string)model["Password"] ?? "", confirm = (string)model["ConfirmPassword"];
			var state = new JsonObject();
			if (password.Length < 6)
				state["model.Password"] = new JsonArray("The Password must be at least 6 characters long.");
			if (password != confirm)
				state["model.ConfirmPassword"] = new JsonArray("The password and confirmation password do not match.");
			if (state.Count == 0)
			{
				var failures = new List<string>();
				if (FindAccount(email) != null)
					failures.Add("Name " + email + " is already taken.");
				if (!new System.ComponentModel.DataAnnotations.EmailAddressAttribute().IsValid(email) || email.Any(char.IsWhiteSpace))
					failures.Add("Email '" + email + "' is invalid.");
				failures.AddRange(PasswordRuleFailures(password, "have"));
				if (failures.Count > 0)
					state[""] = new JsonArray(failures.Select(e => (JsonNode)e).ToArray());
			}
			if (state.Count > 0)
				return new Reply { Status = 400, Body = new JsonObject { ["Message"] = "The request is invalid.", ["ModelState"] = state }.ToJsonString(ReplyOptions) };
			var account = new Account { Id = State.NextId++, Email = email };
			SetPassword(account, password);
			State.Accounts.Add(account);
			dirty = true;
			return new Reply();
		}

		Reply ForgotPassword(JsonNode model)
		{
			var account = FindAccount((string)model["Email"]);
			// Unknown addresses get the same answer, so the form tells nobody who has an account.
			if (account != null)
			{
				State.Outbox.Add(new JsonObject { ["to"] = account.Email, ["subject"] = "Reset Password", ["code"] = NewToken(), ["time"] = DateTime.UtcNow });
				dirty = true;
			}
			return new Reply();
		}

		Reply ChangePassword(Account account, JsonNode model)
		{
			string password = (string)model["NewPassword"] ?? "";
			if (password != (string)model["ConfirmPassword"])
				return Invalid("The new password and confirmation password do not match.");
			if (!PasswordMatches(account, (string)model["OldPassword"]))
				return Invalid("Incorrect password.");
			// Rule failures come back as a 200 text, which is how ChangePasswordActivity reads them.
			if (password.Length < 6)
				return Ok(JsonValue.Create("The New password must be at least 6 characters long."));
			var failures = PasswordRuleFailures(password, "contain");
			if (failures.Count > 0)
				return Ok(JsonValue.Create(string.Join(" ", failures)));
			SetPassword(account, password);
			dirty = true;
			return new Reply();
		}

		static string ExternalLoginUrl(string provider, string redirect, string state)
		{
			return "/api/Account/ExternalLogin?provider=" + provider + "&response_type=token&redirect_uri=" + Uri.EscapeDataString(redirect ?? "") + "&state=" + state;
		}

		Reply ExternalLogins(string returnUrl)
		{
			var logins = new JsonArray();
			foreach (var provider in new[] { "Google", "Facebook" })
			{
				var state = NewToken();
				logins.Add(new JsonObject { ["Name"] = provider, ["Url"] = ExternalLoginUrl(provider, returnUrl, state), ["State"] = state });
			}
			return Ok(logins);
		}

		/// <summary>
		/// The provider's sign-in page: it signs in that provider's one account (made on first use) and
		/// redirects to the app's callback with this server's bearer token and a provider token.
		/// </summary>
		Reply ExternalLogin(string provider, string redirect, string state)
		{
			provider = new[] { "Google", "Facebook" }.FirstOrDefault(e => string.Equals(e, provider, StringComparison.OrdinalIgnoreCase));
			if (provider == null || string.IsNullOrEmpty(redirect) || !Uri.IsWellFormedUriString(redirect, UriKind.Absolute))
				return Invalid("Unknown provider or redirect.");
			// Unlike Google or Facebook sign-in, which ask the user for credentials, no provider
			// page is shown: each call signs in the one fixed account for that provider, creating
			// it here on first use, and redirects at once.
			var email = provider.ToLowerInvariant() + ".user@localhost";
			var account = FindAccount(email);
			if (account == null)
			{
				account = new Account { Id = State.NextId++, Email = email, Provider = provider, FirstName = provider, LastName = "User" };
				State.Accounts.Add(account);
			}
			var token = IssueToken(account, null, out _);
			// The provider token is minted and stored by this server with the same lifetime as the
			// bearer token, rather than coming from Google or Facebook; GraphMe and GoogleUserInfo
			// accept only tokens issued this way for their own provider.
			var providerToken = IssueToken(account, provider, out _);
			return new Reply
			{
				Status = 302,
				Location = redirect + "#access_token=" + token + "&token_type=bearer&expires_in=" + TokenSeconds + "&userName=" + Uri.EscapeDataString(email)
					+ "&provider_token=" + providerToken + "&state=" + Uri.EscapeDataString(state ?? ""),
			};
		}

		Account ProviderAccount(string token, string provider)
		{
			if (token == null || !State.Tokens.TryGetValue(token.Trim(), out var grant) || grant.Provider != provider || grant.Expires <= DateTime.UtcNow)
				return null;
			return State.Accounts.FirstOrDefault(e => e.Id == grant.AccountId);
		}

		/// <summary>
		/// Unlike the Graph's /me, whose default answer is only id and name, this always returns
		/// first_name, last_name and email and ignores any fields parameter; the id is this
		/// server's account id.
		/// </summary>
		Reply GraphMe(string token)
		{
			var account = ProviderAccount(token, "Facebook");
			if (account == null)
				return new Reply { Status = 400, Body = "{\"error\":{\"message\":\"Invalid OAuth access token.\",\"type\":\"OAuthException\",\"code\":190}}" };
			return Ok(new JsonObject { ["id"] = account.Id.ToString(), ["first_name"] = account.FirstName, ["last_name"] = account.LastName, ["email"] = account.Email });
		}

		Reply GoogleUserInfo(string token)
		{
			var account = ProviderAccount(token, "Google");
			if (account == null)
				return new Reply { Status = 401, Body = "{\"error\":{\"code\":401,\"message\":\"Invalid Credentials\"}}" };
			return Ok(new JsonObject { ["id"] = account.Id.ToString(), ["given_name"] = account.FirstName, ["family_name"] = account.LastName, ["email"] = account.Email });
		}

		/// <summary>
		/// The Twitter sign-in context: the app's consumer keys and a request token, with the address of the
		/// Twitter sign-in stand-in that sends the user back to redirectUrl.
		/// </summary>
		Reply TwitterContext(JsonNode model)
		{
			if (State.ConsumerKey == null)
			{
				State.ConsumerKey = NewToken();
				State.ConsumerSecret = NewToken();
				dirty = true;
			}
			var key = NewToken();
			return Ok(new JsonObject
			{
				["AuthorizationURL"] = BaseUrl + "signin/twitter/authorize?oauth_token=" + key + "&oauth_callback=" + Uri.EscapeDataString((string)Get(model, "redirectUrl") ?? ""),
				["Token"] = new JsonObject
				{
					["ConsumerCredentials"] = new JsonObject { ["ConsumerKey"] = State.ConsumerKey, ["ConsumerSecret"] = State.ConsumerSecret, ["ApplicationOnlyBearerToken"] = null },
					["AuthorizationKey"] = key,
					["AuthorizationSecret"] = NewToken(),
					["VerifierCode"] = null,
					["AuthorizationUniqueIdentifier"] = NewToken(),
				},
			});
		}

		#endregion

		#region Helpers

		static JsonNode Json(string body)
		{
			return JsonNode.Parse(body, NodeOptions) ?? throw new FormatException();
		}

		static NameValueCollection ParseForm(string body)
		{
			var form = new NameValueCollection();
			foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = pair.Split('=', 2);
				form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
			}
			return form;
		}

		static string Message(string text)
		{
			return new JsonObject { ["Message"] = text }.ToJsonString(ReplyOptions);
		}

		static Reply Ok(JsonNode node)
		{
			return new Reply { Body = node.ToJsonString(ReplyOptions) };
		}

		static Reply Invalid(string text)
		{
			return new Reply { Status = 400, Body = new JsonObject { ["Message"] = "The request is invalid.", ["ModelState"] = new JsonObject { [""] = new JsonArray(text) } }.ToJsonString(ReplyOptions) };
		}

		static Reply NotFound()
		{
			return new Reply { Status = 404, Body = Message("No HTTP resource was found that matches the request URI.") };
		}

		#endregion
	}
}
