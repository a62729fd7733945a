using System.Linq;
using Xamarin.Forms;
using Xunit;
using ZalteLin.Pages;

namespace ZalteLin.Tests.Head
{
	public class HeadTests
	{
		[Fact]
		public void TheLinkOpensLoginWhichFindsADomainAndShowsTheSite()
		{
			var phone = new HeadPhone();
			phone.WaitForSite();
			Assert.IsType<NavigationPage>(phone.App.MainPage);
			Assert.Contains("web: http://localhost:49205/www1/default.aspx?lang=", phone.Screen);
		}

		[Fact]
		public void AQuickLoginLinkWithNoUserNameWarns()
		{
			var phone = new HeadPhone();
			phone.WaitForSite();
			phone.Link("zaltelin://graphic");
			Assert.Contains("dialog:", phone.Screen);
		}
	}
}
