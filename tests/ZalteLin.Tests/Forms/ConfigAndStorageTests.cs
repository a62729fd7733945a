/*
 * Checks ConfigHelper, which builds API addresses and reads the quick-login and language settings
 * from embedded files. It also checks LocalLoginSetting and DomainStorage, whose values outlive
 * the instance that set them. Each storage test first calls FormsHost.Start, which deletes the
 * secure storage file, so it begins with nothing saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZalteLin.Helpers;
using ZalteLin.Models;

namespace ZalteLin.Tests.Forms
{
	public class ConfigAndStorageTests
	{
		[Fact]
		public void The_API_addresses_join_each_configured_address_with_the_method()
		{
			var urls = new ConfigHelper().GetApiUrl("noc", "GetDomain");

			Assert.Equal(new[] { "http://localhost:49205/api/Domain/GetDomain", "http://localhost:49205/api-b/Domain/GetDomain" }, urls);
		}

		[Fact]
		public void An_unknown_API_type_or_method_throws()
		{
			Assert.Throws<InvalidOperationException>(() => new ConfigHelper().GetApiUrl("CMS", "GetDomain"));
			// Lower-case noc works above, yet NOC with a lower-cased method gives
			// KeyNotFoundException rather than the unknown-type InvalidOperationException.
			Assert.Throws<KeyNotFoundException>(() => new ConfigHelper().GetApiUrl("NOC", "getdomain"));
		}

		[Fact]
		public void The_quick_login_and_language_settings_are_read_from_the_embedded_files()
		{
			var config = new ConfigHelper();

			var graphics = config.FastLoginConfig.GraphicsSetting;
			Assert.Equal((3, 3, "#606060", 5), (graphics.HorizontalTouchPoints, graphics.VerticalTouchPoints, graphics.GraphicsBackGroundColor, graphics.LockErrorCount));
			Assert.Equal("en", config.LanguageConfig.Single().LanguageID);
		}

		[Fact]
		public void The_quick_login_list_and_the_pattern_being_set_are_kept_until_removed()
		{
			FormsHost.Start();
			// Each value goes through a new LocalLoginSetting, so the reads below show it reached
			// storage and not an instance field.
			new LocalLoginSetting().FastLoginList = new List<FastLogin> { new FastLogin { UserName = "u1", FastLoginType = FastLoginType.Graphic | FastLoginType.Biometric, GraphicsLoginPassword = "1235" } };
			new LocalLoginSetting().NewGraphicLoginPassword = "159";

			var setting = new LocalLoginSetting();
			var saved = setting.FastLoginList.Single();
			// This compares against the numeric 3, so it holds only while Graphic | Biometric has
			// that value.
			Assert.Equal(("u1", (FastLoginType)3, "1235"), (saved.UserName, saved.FastLoginType, saved.GraphicsLoginPassword));
			Assert.Equal("159", setting.NewGraphicLoginPassword);

			// After RemoveConfirmProperties the pattern being set reads back as empty, and a null
			// list reads back as an empty one.
			setting.RemoveConfirmProperties();
			setting.FastLoginList = null;
			Assert.Equal(string.Empty, new LocalLoginSetting().NewGraphicLoginPassword);
			Assert.Empty(new LocalLoginSetting().FastLoginList);
		}

		[Fact]
		public async Task The_domain_list_is_kept_until_removed()
		{
			FormsHost.Start();
			new DomainStorage().DomainList = await new SmartDomainHelper().GetDomainsFromApi();

			Assert.Equal(2, new DomainStorage().DomainList.Length);

			new DomainStorage().RemoveDomainList();
			Assert.Empty(new DomainStorage().DomainList);
		}
	}
}
