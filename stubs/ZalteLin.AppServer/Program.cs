// Stands in for the app's own server: runs the stand-in on http://localhost:49204/ until killed.
// Usage: ZalteLin.AppServer [state folder]   (default: <local application data>/ZalteLin.AppServer)
using System;
using System.IO;
using System.Threading;

namespace ZalteLin.AppServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var stateDir = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalteLin.AppServer");
			var server = AppServer.Start(stateDir);
			Console.WriteLine("App server stand-in on " + server.BaseUrl + " (state: " + Path.GetFullPath(stateDir) + ")");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			stop.Wait();
			server.Stop();
		}
	}
}
