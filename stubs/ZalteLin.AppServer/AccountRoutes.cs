// Stands in for the app's own server: the signed-in account's routes (its entries, the catalogue of
// sectors, tags, system posts and system images, subscriptions) and the files it serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ZalteLin.AppServer
{
	public partial class AppServer
	{
		public const int TrialDays = 7;
		List<JsonNode> sectors, tags, systemPosts;
		Dictionary<int, byte[]> systemImages;
		Dictionary<string, (string field, Func<IEnumerable<int>> ids)> links;

		void LoadCatalogue()
		{
			JsonNode data;
			using (var stream = typeof(AppServer).Assembly.GetManifestResourceStream("catalogue.json"))
				data = JsonNode.Parse(stream);
			sectors = data["sectors"].AsArray().ToList();
			tags = data["tags"].AsArray().ToList();
			systemPosts = data["systemPosts"].AsArray().ToList();
			// The posts' dates are written for the catalogue's year and served moved by whole years to the
			// current one, as a catalogue kept up to date would have them.
			int years = DateTime.Now.Year - (int)data["year"];
			foreach (var post in systemPosts)
				foreach (var field in new[] { "start", "end" })
					post[field] = Date(post[field]).AddYears(years).ToString("o", CultureInfo.InvariantCulture);
			// The daily post is served as one post for each day from the first of last month to the end of the third
			// month ahead (the months the calendar shows around today, and those its saves and CheckUpdateState reach),
			// going out on that day only and numbered by its date, so a link names the same day's post on later starts
			// (and one to a day gone from the window is no longer listed).
			var month = DateTime.Today.AddDays(1 - DateTime.Today.Day);
			for (var day = month.AddMonths(-1); day < month.AddMonths(4); day = day.AddDays(1))
			{
				var post = data["daily"].DeepClone();
				post["id"] = int.Parse(day.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
				post["start"] = day.ToString("o", CultureInfo.InvariantCulture);
				post["end"] = day.AddDays(1).AddMilliseconds(-200).ToString("o", CultureInfo.InvariantCulture);
				systemPosts.Add(post);
			}
			systemImages = data["images"].AsArray().ToDictionary(e => (int)e["id"], e => Convert.FromBase64String((string)e["png"]));
			links = new Dictionary<string, (string, Func<IEnumerable<int>>)>
			{
				["accountsectorlink"] = ("sectorId", () => sectors.Select(e => (int)e["id"])),
				["accounttaglink"] = ("tagId", () => tags.Select(e => (int)e["id"])),
				["accountsystempostlink"] = ("systemPostId", () => systemPosts.Select(e => (int)e["id"])),
			};
		}

		static readonly string[] Collections = { "accountsectorlink", "accounttaglink", "accountsystempostlink", "facebookcredential", "facebookpage", "googlecredential", "twittercredential", "userfeedback" };

		Reply AccountRoute(Account account, string method, string[] seg, string body)
		{
			if (seg.Length < 2 || seg.Length > 3)
				return null;
			string name = seg[1], sub = seg.Length > 2 ? seg[2] : null;
			bool hasId = int.TryParse(sub, out int id);
			switch (method + " " + name + (sub != null && !hasId ? "/" + sub : ""))
			{
				case "POST account/changepassword":
					return ChangePassword(account, Json(body));
				case "POST twitterauth/createcontext":
					return TwitterContext(Json(body));
				case "GET account/phonenumber":
					return Ok(new JsonObject { ["Number"] = account.PhoneNumber ?? "" });
				case "POST account/phonenumber":
					account.PhoneNumber = (string)Get(Json(body), "Number") ?? "";
					dirty = true;
					return new Reply();
				case "GET account/getemail":
					return Ok(JsonValue.Create(account.Email));
				case "GET accountsubscriptions/get":
					return Ok(JsonValue.Create(account.SubscriptionExpiry == null ? NoSubscription : Utc(account.SubscriptionExpiry.Value)));
				case "POST accountsubscriptions/add":
					return Subscribe(account, Json(body));
				case "GET accountinfo" when !hasId:
					return Ok(new JsonArray(account.List("accountinfo").Select(e => e.DeepClone()).ToArray()));
				case "POST accountinfo" when !hasId:
				case "PUT accountinfo" when hasId:
					return SaveAccountInfo(account, Json(body), method == "PUT" ? id : (int?)null);
				case "GET accountsectors" when !hasId:
					return Ok(Chosen(account, sectors, "accountsectorlink", "sectorId"));
				case "GET accounttags" when !hasId:
					return Ok(Chosen(account, tags, "accounttaglink", "tagId"));
				case "GET accountsystemposts" when !hasId:
					return Ok(new JsonArray(account.List("accountsystempostlink").Join(systemPosts, e => Int(e, "systemPostId"), p => (int?)p["id"], (e, p) => SystemPost(p, e)).ToArray()));
				case "POST accountselectedsystemposts" when !hasId:
					return SelectSystemPosts(account, Json(body));
				case "POST accountsystempostlink/addmeny":
					return AddMany(account, Json(body).AsArray());
				case "DELETE accountsystempostlink/deletemeny":
					var remove = Json(body).AsArray().Select(e => Int(e, "id")).ToList();
					account.List("accountsystempostlink").RemoveAll(e => remove.Contains(Int(e, "id")));
					dirty = true;
					return new Reply();
				case "DELETE accountsystempostlink/clear":
					account.List("accountsystempostlink").Clear();
					dirty = true;
					return new Reply();
				case "GET systemimage" when hasId:
					if (!systemImages.ContainsKey(id))
						return NotFound();
					return Ok(new JsonObject { ["id"] = id, ["path"] = BaseUrl + "files/system/" + id + ".png?sv=local&sig=" + id, ["thumbnailPath"] = BaseUrl + "files/system/" + id + ".png?size=thumb" });
				case "GET accountrecurrence" when !hasId:
					var recurrence = account.List("accountrecurrence").FirstOrDefault();
					return recurrence == null ? NotFound() : Ok(recurrence.DeepClone());
				case "POST accountrecurrence" when !hasId:
					var model = Json(body);
					var saved = new JsonObject { ["id"] = Int(account.List("accountrecurrence").FirstOrDefault(), "id") ?? State.NextId++, ["RecurenceType"] = Int(model, "RecurenceType") ?? 0, ["StartTime"] = Get(model, "StartTime")?.DeepClone() };
					account.List("accountrecurrence").Clear();
					account.List("accountrecurrence").Add(saved);
					dirty = true;
					return Ok(saved.DeepClone());
				case "POST posthistory/timeframe":
					var frame = Json(body);
					DateTime from = Date(Get(frame, "StartTime")), to = Date(Get(frame, "EndTime"));
					return Ok(new JsonArray(account.List("posthistory").Where(e => Date(Get(e, "postTime")) >= from && Date(Get(e, "postTime")) <= to).Select(e => e.DeepClone()).ToArray()));
				case "GET postscheduling" when !hasId:
					return Ok(new JsonArray(account.List("postscheduling").Select(e => WithImages(account, e)).ToArray()));
				case "POST postscheduling" when !hasId:
					return SavePost(account, Json(body).AsObject());
				case "POST custompostimage" when !hasId:
					return SaveImage(account, Json(body).AsObject(), null);
			}
			var list = name == "custompostimage" || Collections.Contains(name) ? account.List(name) : null;
			if (list == null || (sub != null && !hasId))
				return null;
			var entry = hasId ? list.FirstOrDefault(e => Int(e, "id") == id) : null;
			if (hasId && entry == null)
				return NotFound();
			switch (method)
			{
				case "GET":
					return hasId ? Ok(entry.DeepClone()) : Ok(new JsonArray(list.Select(e => e.DeepClone()).ToArray()));
				case "POST" when !hasId:
					var added = AddEntry(account, name, Json(body).AsObject());
					return added == null ? Invalid("Unknown " + links[name].field + ".") : Ok(new JsonObject { ["id"] = Int(added, "id"), ["object"] = added.DeepClone() });
				case "PUT" when hasId:
					if (name == "custompostimage")
						return SaveImage(account, Json(body).AsObject(), entry);
					var replaced = Normalize(Json(body).AsObject(), id, account.Id);
					list[list.IndexOf(entry)] = replaced;
					dirty = true;
					return new Reply { Status = 204 };
				case "DELETE" when hasId:
					list.Remove(entry);
					if (name == "custompostimage")
						DeleteImageFile(entry);
					dirty = true;
					return Ok(entry.DeepClone());
			}
			return null;
		}

		#region Entries

		static JsonNode Get(JsonNode node, string key)
		{
			return (node as JsonObject)?.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
		}

		static int? Int(JsonNode node, string key)
		{
			var value = Get(node, key);
			return value == null ? null : (int)value;
		}

		static DateTime Date(JsonNode value)
		{
			return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		static string Utc(DateTime time)
		{
			return time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A copy of the posted entry owned by the account under the given id (ids are the server's).
		/// </summary>
		static JsonObject Normalize(JsonObject entry, int id, int accountId)
		{
			var stored = new JsonObject { ["id"] = id, ["accountId"] = accountId };
			foreach (var pair in entry)
				if (!string.Equals(pair.Key, "id", StringComparison.OrdinalIgnoreCase) && !string.Equals(pair.Key, "accountId", StringComparison.OrdinalIgnoreCase))
					stored[pair.Key] = pair.Value?.DeepClone();
			return stored;
		}

		/// <summary>
		/// Adds an entry; a link names a catalogue item that must exist, and linking it twice gives the
		/// first link back. Null when the linked item is unknown.
		/// </summary>
		JsonObject AddEntry(Account account, string name, JsonObject entry)
		{
			var list = account.List(name);
			if (links.TryGetValue(name, out var link))
			{
				int? target = Int(entry, link.field);
				if (target == null || !link.ids().Contains(target.Value))
					return null;
				var existing = list.FirstOrDefault(e => Int(e, link.field) == target);
				if (existing != null)
					return existing;
			}
			var stored = Normalize(entry, State.NextId++, account.Id);
			list.Add(stored);
			dirty = true;
			return stored;
		}

		Reply AddMany(Account account, JsonArray entries)
		{
			if (entries.Any(e => !systemPosts.Any(p => (int)p["id"] == Int(e, "systemPostId"))))
				return Invalid("Unknown systemPostId.");
			return Ok(new JsonArray(entries.Select(e => AddEntry(account, "accountsystempostlink", e.AsObject()).DeepClone()).ToArray()));
		}

		Reply SaveAccountInfo(Account account, JsonNode model, int? id)
		{
			var list = account.List("accountinfo");
			var existing = list.FirstOrDefault();
			// PUT api/AccountInfo/0 is the account's own record: the app PUTs with id 0 until it reloads it.
			if (id != null && id != 0 && Int(existing, "id") != id)
				return NotFound();
			var stored = Normalize(model.AsObject(), Int(existing, "id") ?? State.NextId++, account.Id);
			list.Clear();
			list.Add(stored);
			dirty = true;
			return id == null ? Ok(stored.DeepClone()) : new Reply { Status = 204 };
		}

		/// <summary>
		/// Saves a post with its schedule: a post id the account already has is replaced, none makes a new post.
		/// The reply carries the post id at the top.
		/// </summary>
		Reply SavePost(Account account, JsonObject model)
		{
			var post = Get(model, "jS_Post") as JsonObject ?? throw new FormatException();
			var list = account.List("postscheduling");
			int id = Int(post, "id") ?? 0;
			var existing = list.FirstOrDefault(e => Int(Get(e, "jS_Post"), "id") == id);
			if (id != 0 && existing == null)
				return NotFound();
			if (existing == null)
				id = State.NextId++;
			var stored = new JsonObject();
			foreach (var pair in model)
				if (!string.Equals(pair.Key, "jS_CustomImageIds", StringComparison.OrdinalIgnoreCase))
					stored[pair.Key] = pair.Value?.DeepClone();
			Get(stored, "jS_Post")["id"] = id;
			foreach (var rules in stored.Where(e => e.Value is JsonArray).Select(e => e.Value.AsArray()))
				foreach (var rule in rules.OfType<JsonObject>())
				{
					rule["id"] = State.NextId++;
					rule["postId"] = id;
				}
			if (existing != null)
				list[list.IndexOf(existing)] = stored;
			else
				list.Add(stored);
			dirty = true;
			return Ok(new JsonObject { ["id"] = id, ["object"] = WithImages(account, stored) });
		}

		JsonNode WithImages(Account account, JsonObject post)
		{
			var copy = post.DeepClone().AsObject();
			int? id = Int(Get(post, "jS_Post"), "id");
			copy["jS_CustomImageIds"] = new JsonArray(account.List("custompostimage").Where(e => Int(e, "postID") == id).Select(e => (JsonNode)Int(e, "id")).ToArray());
			return copy;
		}

		/// <summary>
		/// Stores an image's bytes and serves them at its leasedUrl; an image without bytes may only link
		/// to a system image this server serves.
		/// </summary>
		Reply SaveImage(Account account, JsonObject model, JsonObject existing)
		{
			var stored = existing ?? new JsonObject { ["id"] = State.NextId++, ["accountId"] = account.Id };
			int id = Int(stored, "id").Value;
			var data = (string)Get(model, "imageData");
			string link = (string)Get(model, "leasedUrl") ?? "", extension = (string)Get(model, "fileExstention");
			if (string.IsNullOrEmpty(data) && !link.StartsWith(BaseUrl + "files/system/"))
				return Invalid("An image needs its data or a system image link.");
			if (!account.List("postscheduling").Any(e => Int(Get(e, "jS_Post"), "id") == (Int(model, "postID") ?? 0)))
				return Invalid("Unknown postID.");
			if (extension == null || !Regex.IsMatch(extension, @"^\.[A-Za-z0-9]{1,5}$"))
				extension = string.IsNullOrEmpty(data) ? ".png" : ".jpg";
			if (existing != null)
				DeleteImageFile(existing);
			if (!string.IsNullOrEmpty(data))
			{
				File.WriteAllBytes(Path.Combine(StateDir, "files", id + extension.ToLowerInvariant()), Convert.FromBase64String(data));
				link = BaseUrl + "files/" + id + extension.ToLowerInvariant();
			}
			stored["postID"] = Int(model, "postID") ?? 0;
			stored["fileExstention"] = extension;
			stored["leasedUrl"] = link;
			if (existing == null)
				account.List("custompostimage").Add(stored);
			dirty = true;
			return existing == null ? Ok(new JsonObject { ["id"] = id, ["object"] = stored.DeepClone() }) : new Reply { Status = 204 };
		}

		void DeleteImageFile(JsonObject image)
		{
			var link = (string)Get(image, "leasedUrl") ?? "";
			if (link.StartsWith(BaseUrl + "files/") && !link.StartsWith(BaseUrl + "files/system/"))
				File.Delete(Path.Combine(StateDir, "files", link.Substring(BaseUrl.Length + 6)));
		}

		Reply ServeFile(string name)
		{
			byte[] bytes = null;
			var system = Regex.Match(name, @"^system/(\d+)\.png$");
			if (system.Success)
				systemImages.TryGetValue(int.Parse(system.Groups[1].Value), out bytes);
			else if (Regex.IsMatch(name, @"^\d+\.[a-z0-9]{1,5}$") && File.Exists(Path.Combine(StateDir, "files", name)))
				bytes = File.ReadAllBytes(Path.Combine(StateDir, "files", name));
			if (bytes == null)
				return NotFound();
			var type = name.EndsWith(".png") ? "image/png" : name.EndsWith(".jpg") || name.EndsWith(".jpeg") ? "image/jpeg" : "application/octet-stream";
			return new Reply { Bytes = bytes, ContentType = type };
		}

		#endregion

		#region Catalogue

		JsonArray Chosen(Account account, List<JsonNode> catalogue, string linkName, string field)
		{
			var chosen = account.List(linkName).Select(e => Int(e, field)).ToList();
			return new JsonArray(catalogue.Where(e => chosen.Contains((int)e["id"])).Select(e => e.DeepClone()).ToArray());
		}

		/// <summary>
		/// A catalogue post in the shape of SystemPostSchedulingModle; systemPostLink is the account's link to it, if any.
		/// </summary>
		static JsonNode SystemPost(JsonNode post, JsonObject link)
		{
			int id = (int)post["id"], child = id * 100;
			JsonArray Rules(string source, Func<JsonNode, JsonObject> make) =>
				new JsonArray(post[source].AsArray().Select(e => { var rule = make(e); rule["id"] = ++child; rule["postId"] = id; return (JsonNode)rule; }).ToArray());
			JsonArray Links(string source, string field) =>
				new JsonArray(post[source].AsArray().Select(e => (JsonNode)new JsonObject { ["id"] = ++child, ["systemPostId"] = id, [field] = (int)e }).ToArray());
			return new JsonObject
			{
				["jS_Tags"] = Links("tags", "tagId"),
				["jS_Sectors"] = Links("sectors", "sectorId"),
				["jS_SystemImage"] = post["images"].DeepClone(),
				["systemPostID"] = id,
				["postScedulingModel"] = new JsonObject
				{
					["jS_Post"] = new JsonObject { ["id"] = id, ["isActive"] = true, ["message"] = (string)post["message"], ["startTime"] = (string)post["start"], ["endTime"] = (string)post["end"], ["remainingOccurences"] = (int)post["remainingOccurences"], ["isPostingToFacebook"] = true, ["isPostingToTwitter"] = true },
					["jS_PostDays"] = Rules("times", e => new JsonObject { ["postTime"] = (string)e }),
					["jS_PostWeeks"] = Rules("weekdays", e => new JsonObject { ["postDay"] = (int)e }),
					["jS_PostMonths"] = Rules("weeks", e => new JsonObject { ["postWeek"] = (int)e }),
					["jS_PostYears"] = new JsonArray(),
					["jS_CustomImageIds"] = new JsonArray(),
				},
				["systemPostLink"] = link == null ? null : new JsonObject { ["id"] = Int(link, "id"), ["postId"] = id },
			};
		}

		/// <summary>
		/// The catalogue posts for the request: each has one of the asked tags and one of the asked sectors
		/// (an empty list does not filter), and its start-end window overlaps the time frame.
		/// </summary>
		Reply SelectSystemPosts(Account account, JsonNode model)
		{
			var tagIds = (Get(model, "tagIds")?.AsArray() ?? new JsonArray()).Select(e => (int)e).ToList();
			var sectorIds = (Get(model, "sectorIds")?.AsArray() ?? new JsonArray()).Select(e => (int)e).ToList();
			var frame = Get(model, "timeFrame");
			var chosen = systemPosts.Where(p =>
				(tagIds.Count == 0 || p["tags"].AsArray().Any(e => tagIds.Contains((int)e))) &&
				(sectorIds.Count == 0 || p["sectors"].AsArray().Any(e => sectorIds.Contains((int)e))) &&
				(frame == null || (Date(p["start"]) <= Date(Get(frame, "EndTime")) && Date(p["end"]) >= Date(Get(frame, "StartTime")))));
			var linked = account.List("accountsystempostlink");
			return Ok(new JsonArray(chosen.Select(p => SystemPost(p, linked.FirstOrDefault(e => Int(e, "systemPostId") == (int)p["id"]))).ToArray()));
		}

		#endregion

		#region Subscriptions

		Reply Subscribe(Account account, JsonNode model)
		{
			var token = (string)Get(model, "PurchaseToken");
			if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty((string)Get(model, "PurchaseId")))
				return Invalid("The purchase is not valid.");
			var expiry = AddPurchase(account, (string)Get(model, "Type"), token);
			return expiry == null ? Invalid("Unknown product.") : Ok(JsonValue.Create(Utc(expiry.Value)));
		}

		/// <summary>
		/// Records a purchase of "NN_month..." (NN months, or TrialDays for a "... trial") from the later of
		/// now and the current expiry. A purchase token already recorded changes nothing. Null for an unknown product.
		/// </summary>
		DateTime? AddPurchase(Account account, string type, string token)
		{
			if (account.Purchases.Any(e => (string)e["token"] == token))
				return account.SubscriptionExpiry;
			bool trial = type?.EndsWith(" trial") == true;
			var product = trial ? type.Substring(0, type.Length - 6) : type ?? "";
			var match = Regex.Match(product, @"^(\d\d)_month");
			if (!match.Success || int.Parse(match.Groups[1].Value) == 0)
				return null;
			var from = account.SubscriptionExpiry > DateTime.UtcNow ? account.SubscriptionExpiry.Value : DateTime.UtcNow;
			account.SubscriptionExpiry = trial ? from.AddDays(TrialDays) : from.AddMonths(int.Parse(match.Groups[1].Value));
			account.Purchases.Add(new JsonObject { ["token"] = token, ["type"] = type, ["time"] = DateTime.UtcNow, ["expiry"] = account.SubscriptionExpiry });
			dirty = true;
			return account.SubscriptionExpiry;
		}

		#endregion
	}
}
