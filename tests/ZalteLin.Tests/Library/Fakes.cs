using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZalteLin.Tests.Library
{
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
