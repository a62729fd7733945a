using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZalteLin.Tests.Library
{
	/// <summary>
	/// Answers WebRequests to the given Graph addresses from Answer (null: the request fails).
	/// </summary>
	class FakeGraph : IWebRequestCreate
	{
		public static Func<string, string> Answer = url => null;

		static FakeGraph()
		{
			foreach (var prefix in new[] { "https://graph.facebook.com/v3.1/me?fields=posts", "https://graph.facebook.com/v3.1/me?fields=insights", "https://graph.facebook.com/v3.1/page/" })
				WebRequest.RegisterPrefix(prefix, new FakeGraph());
		}

		public static void Use(Func<string, string> answer) => Answer = answer;

		public WebRequest Create(Uri uri) => new Request { Uri = uri };

		class Request : WebRequest
		{
			public Uri Uri;
			public override Uri RequestUri => Uri;

			public override Task<WebResponse> GetResponseAsync()
			{
				string body = Answer(Uri.ToString());
				return body == null ? Task.FromException<WebResponse>(new WebException("not found")) : Task.FromResult<WebResponse>(new Response { Body = body });
			}
		}

		class Response : WebResponse
		{
			public string Body;
			public override Stream GetResponseStream() => new MemoryStream(Encoding.UTF8.GetBytes(Body));
		}
	}

	/// <summary>
	/// A tiny server under http://localhost:49204/libtest/ answering every request with one status
	/// and body; counts the requests.
	/// </summary>
	class TinyServer : IDisposable
	{
		HttpListener listener = new HttpListener();
		public int Requests;
		public string LastAuthorization;

		public TinyServer(int status, string body)
		{
			// The port is fixed; another test run on this machine may hold it for a while.
			for (int attempt = 0; !listener.IsListening; attempt++)
			{
				listener = new HttpListener();
				listener.Prefixes.Add("http://localhost:49204/libtest/");
				try { listener.Start(); }
				catch (HttpListenerException) when (attempt < 120) { Thread.Sleep(1000); }
			}
			Task.Run(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); } catch { return; }
					Interlocked.Increment(ref Requests);
					LastAuthorization = context.Request.Headers["Authorization"];
					context.Response.StatusCode = status;
					var bytes = Encoding.UTF8.GetBytes(body);
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
			});
		}

		public void Dispose() => listener.Close();
	}
}
