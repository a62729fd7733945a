// Stands in for the third-party hosts the library reaches with WebRequest (Facebook Graph and Google
// userinfo): requests to them are sent to the app server stand-in's sign-in routes on localhost instead
// (Graph requests with a page's token are answered from FacebookGraph's pages).
using System;
using System.Net;

namespace ZalteLin.AppServer
{
	public static class ThirdPartyHosts
	{
		static bool registered;

		class Forward : IWebRequestCreate
		{
			readonly string target;

			public Forward(string target)
			{
				this.target = target;
			}

			public WebRequest Create(Uri uri)
			{
				return WebRequest.Create(target + uri.PathAndQuery.TrimStart('/'));
			}
		}

		/// <summary>
		/// https://graph.facebook.com/... goes to /signin/graph/... and https://www.googleapis.com/... to
		/// /signin/google/... of the app server stand-in. Safe to call more than once.
		/// </summary>
		public static void Register(int port = AppServer.DefaultPort)
		{
			lock (typeof(ThirdPartyHosts))
			{
				if (registered)
					return;
				WebRequest.RegisterPrefix("https://graph.facebook.com/", new Forward("http://localhost:" + port + "/signin/graph/"));
				WebRequest.RegisterPrefix("https://www.googleapis.com/", new Forward("http://localhost:" + port + "/signin/google/"));
				registered = true;
			}
		}
	}
}
