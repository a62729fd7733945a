// Stands in for an Android phone: the console that runs the 002 app on the stand-in device (see Device.cs) against the
// app server stand-in, started in this process (or one already running, with --no-server). Reads commands from standard input and prints the screen after each.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ZalteLin.AppServer;
using ZalteLin.StandardLib;

namespace ZalteLin.Device
{
	public static class Program
	{
		const string Help = "commands: tap <id|id:n|text|parent/n> | type <id> <text> | hold <id> <ms> | back | open <uri> | browser | dialog <button>[=<input>] | notification <id> | pick <file> | wait [ms] | screen | quit";

		static string Option(string[] args, string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

		/// <summary>Options: --app &lt;dll&gt; (default: the ZalteLin.Droid beside it), --res &lt;Resources folder&gt;, --state &lt;server state folder&gt;, --no-server.</summary>
		public static int Main(string[] args)
		{
			var appPath = Option(args, "--app");
			var app = appPath != null ? Assembly.LoadFrom(Path.GetFullPath(appPath)) : Assembly.Load("ZalteLin.Droid");
			if (!args.Contains("--no-server")) StartServer(Option(args, "--state"));
			// the library talks to the server on localhost:49204, never to a real one
			Utils.localDebug = true;
			var device = new Device(app, Option(args, "--res"));
			device.Start();
			Console.WriteLine(Help);
			Console.Write(device.Screen());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0) continue;
				string Arg(int i) => parts.Length > i ? parts[i] : null;
				try
				{
					switch (parts[0])
					{
						case "quit": return 0;
						case "tap": device.Tap(line.Trim().Substring(4).Trim()); break;
						case "type": device.Type(Arg(1), Arg(2) ?? ""); break;
						case "hold": device.Hold(Arg(1), int.Parse(Arg(2) ?? "2500")); break;
						case "back": device.Back(); break;
						case "open": device.Open(Arg(1)); break;
						case "browser": Console.WriteLine("browser went to " + device.FollowBrowser()); break;
						case "dialog":
							var answer = line.Trim().Substring(6).Trim().Split('=', 2);
							if (!device.Dialog(answer[0], answer.Length > 1 ? answer[1] : null)) Console.WriteLine("no dialog button " + answer[0]);
							break;
						case "pick": device.Pick(line.Trim().Substring(4).Trim()); break;
						case "notification": device.TapNotification(int.Parse(Arg(1))); break;
						case "wait": device.Wait(int.Parse(Arg(1) ?? "1000")); break;
						case "screen": device.Settle(); break;
						default: Console.WriteLine(Help); continue;
					}
				}
				catch (Exception e) { Console.WriteLine("! " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
				Console.Write(device.Screen());
			}
			return 0;
		}

		/// <summary>Starts the app server stand-in in this process (its state in the folder given, else the server's own default)
		/// and lets it answer the third-party sign-in hosts.</summary>
		static void StartServer(string stateDir)
		{
			stateDir ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalteLin.AppServer");
			try
			{
				var server = AppServer.AppServer.Start(stateDir);
				Console.WriteLine("app server stand-in on " + server.BaseUrl + " (state: " + Path.GetFullPath(stateDir) + ")");
			}
			catch (System.Net.HttpListenerException e)
			{
				Console.WriteLine("localhost:" + AppServer.AppServer.DefaultPort + " is taken (" + e.Message + "): the app talks to the server already there");
			}
			ThirdPartyHosts.Register();
		}
	}
}
