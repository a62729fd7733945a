// Stands in for the Syncfusion.Licensing package: the licence call as the app makes it.
// It registers nothing and grants nothing.
namespace Syncfusion.Licensing
{
	public static class SyncfusionLicenseProvider
	{
		public static void RegisterLicense(string licenseKey)
		{
		}
	}
}
