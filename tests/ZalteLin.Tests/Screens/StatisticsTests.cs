/*
 * Saves one custom post with Facebook switched off, then reads the statistics tab's four gauges
 * from the screen text, in the order Facebook pending, Facebook sent, Twitter pending, Twitter
 * sent.
 */
using System.Linq;
using Xunit;

namespace ZalteLin.Tests.Screens
{
	public class StatisticsTests
	{
		[Fact]
		public void PendingPostsOfTheMonthAreCountedPerNetwork()
		{
			var main = new MainScreen();
			main.Device.Tap("buttonCustom");
			main.Device.Type("messageText", "Counted");
			main.Device.Tap("timeFirstText");
			main.Device.Dialog("OK", "23:59");
			// Facebook off, Twitter left on
			main.Device.Tap("postToFacebook");
			main.Device.Tap("saveOnDataButton");
			main.WaitLoaded();
			main.Device.Tap("StatisiticsButton");
			main.Device.Wait(1500);
			// This keeps the text after each gauge's type name, for example "1 (100/100)".
			var gauges = main.Screen().Split('\n').Where(l => l.Contains("SfCircularGauge")).Select(l => l.Split("SfCircularGauge")[1].Trim());
			// Facebook pending, sent; Twitter pending, sent
			Assert.Equal(new[] { "0 (0/100)", "0 (0/100)", "1 (100/100)", "0 (0/100)" }, gauges);
		}
	}
}
