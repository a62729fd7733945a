// Stands in for the site's servers that 001 talks to: the NOC API that lists the domains
// (<api>/Domain/GetDomain, as ApiConfig.json names it) and each listed domain, a path on this
// server (handler/status.ashx, default.aspx, Logout.aspx). Loopback only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZalteLin.SiteServer
{
	public class SiteServer : IDisposable
	{
		public const string Root = "http://localhost:49205/";

		private readonly HttpListener _listener = new HttpListener();
		private readonly object _gate = new object();
		private readonly List<string> _domains;
		private readonly HashSet<string> _downDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _downApis = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public SiteServer(params string[] domains)
		{
			_domains = domains.Length > 0 ? domains.ToList() : new List<string> { "www1", "www2" };
			_listener.Prefixes.Add(Root);
		}

		/// <summary>The app version the domain list announces.</summary>
		public string Version { get; set; } = "v1.084";

		/// <summary>Every request, as path and query, in arrival order.</summary>
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		public static string FullDomain(string name) => Root + name;

		public void Start()
		{
			_listener.Start();
			Task.Run(Listen);
		}

		public void Dispose()
		{
			_listener.Close();
		}

		/// <summary>Takes a domain (its name) or an API (its first path part, e.g. "api") down, or brings it back.</summary>
		public void SetUp(string name, bool up)
		{
			lock (_gate)
			{
				var set = _domains.Contains(name, StringComparer.OrdinalIgnoreCase) ? _downDomains : _downApis;
				if (up)
					set.Remove(name);
				else
					set.Add(name);
			}
		}

		public string Describe()
		{
			lock (_gate)
			{
				return "version " + Version + "; domains: " + string.Join(", ", _domains.Select(d => d + (_downDomains.Contains(d) ? " (down)" : ""))) + "; APIs down: " + string.Join(", ", _downApis);
			}
		}

		private async Task Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception)
				{
					context.Response.Abort();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			Requests.Enqueue(context.Request.Url.PathAndQuery);
			var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			var rest = string.Join("/", parts.Skip(1));
			int status = 404;
			string type = "text/plain", body = "Not found";
			lock (_gate)
			{
				if (rest.Equals("Domain/GetDomain", StringComparison.OrdinalIgnoreCase))
				{
					if (_downApis.Contains(parts[0]))
						(status, body) = (503, "Service unavailable");
					else
						(status, type, body) = (200, "application/json", JsonSerializer.Serialize(_domains.Select(DomainInfo)));
				}
				else if (_domains.Contains(parts[0], StringComparer.OrdinalIgnoreCase))
				{
					if (_downDomains.Contains(parts[0]))
						(status, body) = (503, "Service unavailable");
					else if (rest.Equals("handler/status.ashx", StringComparison.OrdinalIgnoreCase))
						(status, body) = (200, "Success");
					else if (rest.Equals("default.aspx", StringComparison.OrdinalIgnoreCase))
						(status, type, body) = (200, "text/html", Page(parts[0], "<form method=\"post\"><input id=\"UserName\" name=\"UserName\" /><input id=\"Password\" name=\"Password\" type=\"password\" /><button>Log in</button></form>"));
					else if (rest.Equals("Logout.aspx", StringComparison.OrdinalIgnoreCase))
						(status, type, body) = (200, "text/html", Page(parts[0], "<p>You have logged out.</p><a href=\"default.aspx\">Log in</a>"));
				}
			}
			var bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = type + "; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private Dictionary<string, string> DomainInfo(string name)
		{
			return new Dictionary<string, string>
			{
				["FullDomain"] = FullDomain(name),
				["Domain"] = "localhost",
				["Marketing"] = "Others",
				["Version"] = Version,
				["DownloadLink"] = FullDomain(name) + "/download/ZalteLin.apk",
				["IosDownloadLink"] = FullDomain(name) + "/download/ZalteLin.ipa",
			};
		}

		private static string Page(string domain, string content)
		{
			return "<!DOCTYPE html><html><head><title>" + domain + "</title><script>var userName = '';</script></head><body>" + content + "</body></html>";
		}
	}
}
