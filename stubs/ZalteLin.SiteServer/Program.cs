// The site stand-in as a program: serves until "quit" (or for good when standard input is closed).
// Commands: down <domain|api>, up <domain|api>, version <v>, list, quit.
using System;
using System.Threading;

namespace ZalteLin.SiteServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using (var server = new SiteServer(args))
			{
				server.Start();
				Console.WriteLine("Site stand-in on " + SiteServer.Root + ": " + server.Describe());
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
						continue;
					if (words[0] == "quit")
						return;
					if (words.Length == 2 && (words[0] == "down" || words[0] == "up"))
						server.SetUp(words[1], words[0] == "up");
					else if (words.Length == 2 && words[0] == "version")
						server.Version = words[1];
					else if (words[0] != "list")
						Console.WriteLine("commands: down <domain|api>, up <domain|api>, version <v>, list, quit");
					Console.WriteLine(server.Describe());
				}
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
