// Stands in for Acr.UserDialogs: the app hands it the Application at start; no dialog of it is
// shown by the built code.
namespace Acr.UserDialogs
{
	public static class UserDialogs
	{
		public static Android.App.Application Application { get; private set; }

		public static void Init(Android.App.Application application)
		{
			Application = application;
		}
	}
}
