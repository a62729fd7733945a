/*
 * Runs DatabaseController's fetch, post, put and delete calls against the test app server, each
 * test with a new account from TestServer.NewAccount. Each test writes through one route and reads
 * back through another, so a passing test shows that the server stored what the library sent. The
 * reply strings are read the way the app reads them: JSON through Newtonsoft.Json, null when a
 * call fails or is refused, and "" for an empty (no content) reply. Subscription times are read as
 * SignInActivity reads them, through Expiry.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationController;

namespace ZalteLin.Tests.AppServer
{
	/// <summary>
	/// The library's authenticated CRUD job (DatabaseController) against the app server stand-in.
	/// </summary>
	public class DatabaseControllerTests
	{
		/// <summary>
		/// One active post running from 2026-01-01 to 2027-01-01 with a single post day at 09:00.
		/// Only the message changes between calls, so a read-back shows whether the create or the
		/// edit was stored.
		/// </summary>
		static PostScheduling NewPost(string message) => new PostScheduling
		{
			jS_Post = new JS_Post { isActive = true, message = message, startTime = new DateTime(2026, 1, 1), endTime = new DateTime(2027, 1, 1) },
			jS_PostDays = new[] { new JS_PostDay { postTime = TimeSpan.FromHours(9) } },
		};

		[Fact]
		public async Task Crud_EntriesPostPutFetchAndDeleteThroughTheServer()
		{
			// A new account per test keeps entries from other tests out of the Empty and Single
			// checks below.
			var me = TestServer.NewAccount();
			// The account starts with no sector links, so the Single check after the post counts
			// only this test's link.
			Assert.Empty(await DatabaseController.FetchUserEntry<JS_AccountSectorLink>(JS_AccountSectorLink.GetApiRefrence, me));

			// A non-null reply is the library's sign of a successful post.
			Assert.NotNull(await DatabaseController.PostEntry(new JS_AccountSectorLink { sectorId = 2 }, me));
			var links = await DatabaseController.FetchUserEntry<JS_AccountSectorLink>(JS_AccountSectorLink.GetApiRefrence, me);
			Assert.Equal(2, Assert.Single(links).sectorId);
			// The account's sectors are reached through its links, so the sector posted as id 2
			// comes back by name from the server's catalogue.
			Assert.Equal("Hospitality", Assert.Single(await DatabaseController.FetchUserEntry<JS_Sector>(JS_Sector.GetAccountApiRefrence, me)).name);

			// The post's id from this reply is what the image below is attached to.
			int postId = JsonConvert.DeserializeObject<JS_Post>(await DatabaseController.PostEntry(NewPost("first"), me)).id;
			// An image post replies with a PostResponce wrapper, not the bare entry, and its id is
			// used for the PUT and the fetch.
			var image = JsonConvert.DeserializeObject<PostResponce<CustomPostImage>>(await DatabaseController.PostEntry(new CustomPostImage { postID = postId, imageData = new byte[] { 1, 2, 3 }, fileExstention = ".jpg", leasedUrl = "" }, me));
			// An empty reply means the PUT succeeded with no content, the same 204 reading as the
			// account info PUT in the next test.
			Assert.Equal("", await DatabaseController.PutEntry(new CustomPostImage { id = image.id, postID = postId, imageData = new byte[] { 4, 5 }, fileExstention = ".jpg", leasedUrl = "" }, image.id, me));
			var fetched = await DatabaseController.FetchEntry<CustomPostImage>(CustomPostImage.GetApiRefrence, image.id, me);
			// The bytes behind leasedUrl must be the PUT's {4, 5}, not the posted {1, 2, 3}, which
			// shows that the PUT replaced the stored image data.
			Assert.Equal(new byte[] { 4, 5 }, await new HttpClient().GetByteArrayAsync(fetched.leasedUrl));

			var edit = NewPost("edited");
			// A post that carries an existing id is an edit: the same id comes back, and the
			// Single below shows that no second post was made.
			edit.jS_Post.id = postId;
			Assert.Equal(postId, JsonConvert.DeserializeObject<JS_Post>(await DatabaseController.PostEntry(edit, me)).id);
			var post = Assert.Single(await DatabaseController.FetchUserEntry<PostScheduling>(PostScheduling.GetApiRefrnece, me));
			Assert.Equal("edited", post.jS_Post.message);
			// The image posted earlier stays attached to the edited post.
			Assert.Equal(new[] { image.id }, post.jS_CustomImageIds);

			// The empty instance only picks the type and its route; the id of the link to delete
			// comes from the earlier fetch.
			Assert.NotNull(await DatabaseController.DeleteEntry(new JS_AccountSectorLink(), links[0].id, me));
			Assert.Empty(await DatabaseController.FetchUserEntry<JS_AccountSectorLink>(JS_AccountSectorLink.GetApiRefrence, me));
			// FetchNonTypedData hands back the raw JSON reply, so the email arrives as a quoted
			// JSON string.
			Assert.Equal("\"" + me.SynolioTokenResponce.userName + "\"", await DatabaseController.FetchNonTypedData("api/Account/GetEmail", null, me));
		}

		[Fact]
		public async Task Statuses_NotFoundIsNull_NoContentIsEmpty_RefusedTokenIsNull()
		{
			var me = TestServer.NewAccount();
			// Before anything is posted, a fetch by null id gives null rather than an empty
			// object.
			Assert.Null(await DatabaseController.FetchEntry<AccountRecurrenceModel>(AccountRecurrenceModel.GetApiRefrence, null, me));
			await DatabaseController.PostEntry(new AccountRecurrenceModel { RecurenceType = 3, StartTime = new DateTime(2026, 1, 5) }, me);
			Assert.Equal(3, (await DatabaseController.FetchEntry<AccountRecurrenceModel>(AccountRecurrenceModel.GetApiRefrence, null, me)).RecurenceType);

			// The app PUTs its account info to id 0 until it reloads the record (204 reads as "").
			Assert.Equal("", await DatabaseController.PutEntry(new JS_AccountInfo { firstName = "Ann" }, 0, me));
			// The PUT to id 0 still stores the record: exactly one account info with the given
			// name reads back.
			Assert.Equal("Ann", Assert.Single(await DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, me)).firstName);
			// The phone number fetch differs from the recurrence fetch: before any number is
			// posted, it gives an object with an empty Number, not null.
			Assert.Equal("", (await DatabaseController.FetchEntry<PhoneNumberModle>(PhoneNumberModle.GetApiRefrence, null, me)).Number);
			// Posting a phone number replies with no content, read as "".
			Assert.Equal("", await DatabaseController.PostEntry(new PhoneNumberModle { Number = "0123" }, me));

			// This link post fails, and the library reads the failed post as null, just as it
			// reads the refused token below.
			Assert.Null(await DatabaseController.PostEntry(new JS_AccountTagLink { tagId = 99 }, me));
			// The token was never issued by the server, so the call that needs it is refused.
			var stranger = new AuthenticationInstance { SynolioTokenResponce = new SynolioTokenResponce { access_token = "unknown", userName = "x" } };
			Assert.Null(await DatabaseController.FetchNonTypedData("api/AccountSubscriptions/Get", null, stranger));
		}

		/// <summary>
		/// "abc" fails the length rule, "abcdefgh" fails the character rule, and "Abcdef1!" passes,
		/// giving an empty reply.
		/// </summary>
		[Theory]
		[InlineData("abc", "characters long")]
		[InlineData("abcdefgh", "must contain")]
		[InlineData("Abcdef1!", "")]
		public async Task ChangePassword_RepliesAsChangePasswordActivityReadsThem(string password, string expected)
		{
			var me = TestServer.NewAccount();
			var reply = await DatabaseController.PostEntry(new ChangePasswordModle { OldPassword = "Passw0rd!", NewPassword = password, ConfirmPassword = password }, me);

			// Contains("") is always true, so for the valid password the checks that follow do the
			// work.
			Assert.Contains(expected, reply);
			Assert.Equal(expected == "", reply == "");
			// Signing in with the new password must succeed exactly when the change was accepted.
			// The instance goes by ref, so a successful sign-in updates it.
			Assert.Equal(expected == "", AuthWithSynolio(me.SynolioTokenResponce.userName, password, ref me));
		}

		[Fact]
		public async Task SystemPostLinks_AddManyDeleteManyAndClear()
		{
			var me = TestServer.NewAccount();
			// This overload takes JSON already serialized and an explicit route, so both links are
			// added in one request.
			await DatabaseController.PostEntry(JsonConvert.SerializeObject(new[] { new JS_AccountSystemPostLink { systemPostId = 2 }, new JS_AccountSystemPostLink { systemPostId = 3 } }), "api/AccountSystemPostLink/AddMeny", me);
			var linked = await DatabaseController.FetchUserEntry<SystemPostSchedulingModle>(SystemPostSchedulingModle.GetAccountApiRefrence, me);
			var links = await DatabaseController.FetchUserEntry<JS_AccountSystemPostLink>(JS_AccountSystemPostLink.GetAccountApiRefrence, me);
			// The linked system posts come back in posting order, 2 then 3.
			Assert.Equal(new[] { 2, 3 }, linked.Select(e => e.systemPostID));
			// Each linked post carries its link record, and the link ids line up with the separate
			// links fetch, in the same order.
			Assert.Equal(links.Select(e => e.id), linked.Select(e => e.systemPostLink.id));

			// DeleteMeny takes the serialized list (here only the first link) and no id, so only
			// post 2 goes.
			await DatabaseController.DeleteEntry(JsonConvert.SerializeObject(links.Take(1)), "api/AccountSystemPostLink/DeleteMeny", null, me);
			Assert.Equal(new[] { 3 }, (await DatabaseController.FetchUserEntry<SystemPostSchedulingModle>(SystemPostSchedulingModle.GetAccountApiRefrence, me)).Select(e => e.systemPostID));
			// The delete-all route clears the remaining link without an id.
			await DatabaseController.DeleteEntry<SystemPostSchedulingModle>(JS_AccountSystemPostLink.DeleteAllAccountApiRefrence, me);
			Assert.Empty(await DatabaseController.FetchUserEntry<SystemPostSchedulingModle>(SystemPostSchedulingModle.GetAccountApiRefrence, me));
		}

		/// <summary>
		/// In expected, "days" is replaced by the ids of the daily posts that tag 1 brings, and the
		/// whole string is compared, so the order counts. The "last July" case expects only the
		/// ended post, 9.
		/// </summary>
		[Theory]
		[InlineData(new[] { 4 }, new[] { 1 }, "this month", "7 10")]
		[InlineData(new[] { 1 }, new int[0], "this month", "1 10 11 days")]
		[InlineData(new[] { 1 }, new int[0], "last July", "9")]
		[InlineData(new int[0], new[] { 5 }, "this month", "5 8")]
		public async Task SelectedSystemPosts_MatchTagsSectorsAndTimeFrame(int[] tagIds, int[] sectorIds, string start, string expected)
		{
			var me = TestServer.NewAccount();
			// the catalogue's posts are served in the current year, the ended one in the last
			var today = DateTime.Today;
			// "last July" starts on July 1 of the year before. The other cases start on the first
			// of the current month, and every frame lasts two months.
			var from = start == "last July" ? new DateTime(today.Year - 1, 7, 1) : new DateTime(today.Year, today.Month, 1);
			var reply = await DatabaseController.PostEntry(new AccountSelectedSystemPosts { tagIds = tagIds, sectorIds = sectorIds, timeFrame = new TimeFrameModel { StartTime = from, EndTime = from.AddMonths(2) } }, me);

			// and with tag 1 the daily post of each day in the time frame, numbered by its date
			var days = Enumerable.Range(0, (from.AddMonths(2) - from).Days + 1).Select(i => from.AddDays(i).ToString("yyyyMMdd"));
			Assert.Equal(expected.Replace("days", string.Join(" ", days)), string.Join(" ", JsonConvert.DeserializeObject<SystemPostSchedulingModle[]>(reply).Select(e => e.systemPostID)));
		}

		/// <summary>
		/// Reads the reply as SignInActivity does: quotes removed, then DateTime.TryParse.
		/// </summary>
		static DateTime Expiry(string reply)
		{
			// The test fails here if the reply is not a date. The value is then converted to UTC
			// so it can be compared with DateTime.UtcNow and with the server's purchase time.
			Assert.True(DateTime.TryParse(reply.Replace("\"", ""), out var time));
			return time.ToUniversalTime();
		}

		[Fact]
		public async Task Subscription_NoneUntilBought()
		{
			var me = TestServer.NewAccount();
			// An account that has never bought anything gets an expiry at or before now, which the
			// app reads as unsubscribed.
			Assert.True(Expiry(await DatabaseController.FetchNonTypedData("api/AccountSubscriptions/Get", null, me)) <= DateTime.UtcNow);
			// A purchase the server holds no record of is refused, and the refusal reads as null.
			Assert.Null(await DatabaseController.PostEntry(new AccountUserSubscription { PurchaseId = "p0", PurchaseToken = "t0", Type = "lifetime", platform = 2 }, me));

			// SetPurchase records a month plan for the account under token t1 and returns its
			// expiry, which the later post refers to by the same token.
			var bought = TestServer.Server.SetPurchase(me.SynolioTokenResponce.userName, "01_month_standard_test", "t1");
			// The expiry read from the reply is expected to carry whole seconds only, so the
			// fraction is cut off before comparing. Example: 12:00:05.734 becomes 12:00:05.
			var expiry = bought.AddTicks(-(bought.Ticks % TimeSpan.TicksPerSecond));
			// A month plan must reach past 27 days from now.
			Assert.True(expiry > DateTime.UtcNow.AddDays(27));
			// The app posts the purchases it still holds each time; the same purchase extends nothing.
			Assert.Equal(expiry, Expiry(await DatabaseController.PostEntry(new AccountUserSubscription { PurchaseId = "p1", PurchaseToken = "t1", Type = "01_month_standard_test", platform = 2 }, me)));
			Assert.Equal(expiry, Expiry(await DatabaseController.FetchNonTypedData("api/AccountSubscriptions/Get", null, me)));
		}
	}
}
