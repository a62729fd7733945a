// Stands in for an Android phone: the console that runs the 002 app on the stand-in device (see Device.cs) against the
// app server stand-in, started in this process (or one already running, with --no-server). Reads commands from standard input and prints the screen after each.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms.Platform.Android;
using ZalteLin.AppServer;
using ZalteLin.StandardLib;

namespace ZalteLin.Device
{
	public static class Program
	{
		const string Help = "commands: tap <id|id:n|text|parent/n> | type <id> <text> | hold <id> <ms> | back | open <uri> | browser | dialog <button>[=<input>] | notification <id> | pick <file> | draw <points> | web <url> | script <expression>=<answer> | biometric <sensor> <availability> <answer> | push <json> | boot | wait [ms] | screen | quit";

		static string Option(string[] args, string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

		/// <summary>Options: --app &lt;dll&gt; (default: the ZalteLin.Droid beside it), --res &lt;Resources folder&gt;, --state &lt;server state folder&gt;, --no-server,
		/// --boot (the phone boots instead of opening the app: what the boot command restarts the device with).</summary>
		public static int Main(string[] args)
		{
			var appPath = Option(args, "--app");
			var app = appPath != null ? Assembly.LoadFrom(Path.GetFullPath(appPath)) : Assembly.Load("ZalteLin.Droid");
			if (!args.Contains("--no-server")) StartServer(Option(args, "--state"));
			// the Google and Facebook profile lookups go to the server stand-in, whichever process runs it
			ThirdPartyHosts.Register();
			// the library talks to the server on localhost:49204, never to a real one
			Utils.localDebug = true;
			var device = new Device(app, Option(args, "--res"));
			if (args.Contains("--boot")) Console.WriteLine("booted: BOOT_COMPLETED sent to " + string.Join(", ", device.Boot().Select(t => t.Name)));
			else device.Start();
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
						case "draw":
						case "web":
							if (!device.Command(parts[0], line.Trim().Substring(parts[0].Length).Trim())) Console.WriteLine("no " + parts[0] + " on this screen");
							break;
						case "script":
							var set = line.Trim().Substring(6).Trim().Split('=', 2);
							if (set.Length > 1) WebViewHost.Answers[set[0]] = set[1]; else WebViewHost.Answers.TryRemove(set[0], out _);
							break;
						case "biometric":
							var b = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
							CrossFingerprint.Current.Sensor = Enum.Parse<AuthenticationType>(b[1], true);
							CrossFingerprint.Current.Availability = Enum.Parse<FingerprintAvailability>(b[2], true);
							CrossFingerprint.Current.Answer = Enum.Parse<FingerprintAuthenticationResultStatus>(b[3], true);
							break;
						case "push": device.Push(line.Trim().Substring(4).Trim()); break;
						case "boot": return Reboot(args);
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

		/// <summary>The phone restarts: the app's process cannot end inside this one, so a new device process boots
		/// (--boot) and gets the commands that follow; this one keeps the app server it started.</summary>
		static int Reboot(string[] args)
		{
			var start = new ProcessStartInfo(Environment.ProcessPath) { RedirectStandardInput = true };
			if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet") start.ArgumentList.Add(typeof(Program).Assembly.Location);
			foreach (var arg in args.Append("--no-server").Append("--boot").Distinct()) start.ArgumentList.Add(arg);
			Console.WriteLine("rebooting");
			using var phone = Process.Start(start);
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) phone.StandardInput.WriteLine(line);
				phone.StandardInput.Close();
			}) { IsBackground = true }.Start();
			phone.WaitForExit();
			return phone.ExitCode;
		}

		/// <summary>Starts the app server stand-in in this process (its state in the folder given, else the server's own default).</summary>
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
		}
	}
}
