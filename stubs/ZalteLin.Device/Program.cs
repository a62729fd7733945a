// Stands in for an Android phone: the console that runs the 002 app on the stand-in device (see Device.cs) against the
// app server stand-in, started in this process. Reads commands from standard input and prints the screen after each.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace ZalteLin.Device
{
	public static class Program
	{
		const string Help = "commands: tap <id|text> | type <id> <text> | hold <id> <ms> | back | open <uri> | browser | dialog <button>[=<input>] | wait [ms] | screen | quit";

		public static int Main(string[] args)
		{
			var appPath = args.SkipWhile(a => a != "--app").Skip(1).FirstOrDefault();
			var app = appPath != null ? Assembly.LoadFrom(Path.GetFullPath(appPath)) : Assembly.Load("ZalteLin.Droid");
			if (!args.Contains("--no-server")) StartServer();
			// the library talks to the server on localhost:49204 (Utils.localDebug), never to a real one
			try { Assembly.Load("ZalteLin.StandardLib").GetTypes().First(t => t.Name == "Utils" && t.GetField("localDebug") != null).GetField("localDebug").SetValue(null, true); }
			catch (FileNotFoundException) { }
			var device = new Device(app, args.SkipWhile(a => a != "--res").Skip(1).FirstOrDefault());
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

		/// <summary>Starts the app server stand-in in this process (when it is built beside the device) and lets it answer the third-party sign-in hosts (ThirdPartyHosts.Register).</summary>
		static void StartServer()
		{
			Assembly server;
			try { server = Assembly.Load("ZalteLin.AppServer"); }
			catch (FileNotFoundException) { Console.WriteLine("(no app server stand-in built: the app talks to whatever answers on localhost:49204)"); return; }
			new Thread(() => server.EntryPoint.Invoke(null, server.EntryPoint.GetParameters().Length == 0 ? null : new object[] { new string[0] })) { IsBackground = true }.Start();
			for (int i = 0; i < 150 && !Listening(49204); i++) Thread.Sleep(100);
			server.GetTypes().FirstOrDefault(t => t.Name == "ThirdPartyHosts")?.GetMethod("Register")?.Invoke(null, null);
		}

		static bool Listening(int port)
		{
			try { using var c = new TcpClient("localhost", port); return true; }
			catch (SocketException) { return false; }
		}
	}
}
