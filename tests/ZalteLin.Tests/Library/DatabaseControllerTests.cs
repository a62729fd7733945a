using System.Threading.Tasks;
using Xunit;
using ZalteLin.StandardLib;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationController;

namespace ZalteLin.Tests.Library
{
	public class DatabaseControllerTests
	{
		static readonly AuthenticationInstance Instance = new AuthenticationInstance { SynolioTokenResponce = new SynolioTokenResponce { access_token = "lib-token", userName = "lib@localhost" } };

		public DatabaseControllerTests() => Utils.localDebug = true;

		[Fact]
		public async Task CheckDatabaseConnection_FindsTheServer()
		{
			TestServer.Start();

			Assert.True(await DatabaseController.CheckDatabaseConnection());
		}

		// Only a thrown exception (here: a reply that is not an array) is tried again; an error
		// status is final.
		[Theory]
		[InlineData(200, "[{\"id\":3,\"name\":\"Retail\"}]", 1, 1)]
		[InlineData(200, "{\"id\":3}", -1, 5)]
		[InlineData(500, "failure", -1, 1)]
		[InlineData(400, "Invalid Authority", -1, 1)]
		[InlineData(404, "", -1, 1)]
		public async Task FetchUserEntry_StatusesAndRetries(int status, string body, int expectedLength, int expectedRequests)
		{
			using var server = new TinyServer(status, body);

			var result = await DatabaseController.FetchUserEntry<JS_Sector>("libtest/Sector", Instance);

			Assert.Equal(expectedLength, result?.Length ?? -1);
			Assert.Equal(expectedRequests, server.Requests);
			Assert.Equal("Bearer lib-token", server.LastAuthorization);
		}

		// Slip: the failure log read the entry's own route, which TimeFrameModel refuses, so a
		// refused request was sent five times.
		[Fact]
		public async Task PostEntry_WithARouteOverride_SendsARefusedRequestOnce()
		{
			using var server = new TinyServer(400, "bad time frame");

			var result = await DatabaseController.PostEntry(new TimeFrameModel(), Instance, postApiOveride: "libtest/PostHistory/TimeFrame");

			Assert.Null(result);
			Assert.Equal(1, server.Requests);
		}
	}
}
