using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using ZalteLin.AppServer;
using ZalteLin.StandardLib;
using ZalteLin.StandardLib.Controllers;

namespace ZalteLin.Tests
{
	/// <summary>
	/// The app server stand-in, started once in this process on http://localhost:49204/ with a fresh
	/// temporary state folder (removed at exit), the library pointed at it and the third-party hosts sent to it.
	/// </summary>
	public static class TestServer
	{
		static readonly object gate = new object();

		public static global::ZalteLin.AppServer.AppServer Server { get; private set; }

		public static global::ZalteLin.AppServer.AppServer Start()
		{
			lock (gate)
			{
				if (Server == null)
				{
					var stateDir = Path.Combine(Path.GetTempPath(), "ZalteLin.Tests." + Guid.NewGuid().ToString("N"));
					// The port is fixed; another test run on this machine may hold it for a while.
					for (int attempt = 0; Server == null; attempt++)
					{
						try
						{
							Server = global::ZalteLin.AppServer.AppServer.Start(stateDir);
						}
						catch (HttpListenerException) when (attempt < 120)
						{
							Thread.Sleep(1000);
						}
					}
					AppDomain.CurrentDomain.ProcessExit += (s, e) =>
					{
						Server.Stop();
						Directory.Delete(stateDir, true);
					};
				}
				Utils.localDebug = true;
				ThirdPartyHosts.Register();
				return Server;
			}
		}

		/// <summary>
		/// A new account (registered over HTTP, not through the code under test), signed in with AuthWithSynolio.
		/// </summary>
		public static AuthenticationInstance NewAccount(string password = "Passw0rd!")
		{
			Start();
			var email = "user" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
			var body = "{\"Email\":\"" + email + "\",\"Password\":\"" + password + "\",\"ConfirmPassword\":\"" + password + "\"}";
			new HttpClient().PostAsync(Utils.ServerURL + "api/Account/Register", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
			AuthenticationInstance instance = null;
			if (!AuthenticationController.AuthWithSynolio(email, password, ref instance))
				throw new InvalidOperationException("Sign-in of " + email + " failed");
			return instance;
		}
	}
}
