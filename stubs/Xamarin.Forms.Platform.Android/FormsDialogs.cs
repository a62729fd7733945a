// Part of the Xamarin.Forms Android platform stand-in: the pages' alerts and prompts, shown as the
// phone's dialogs; pressing a button answers the page (a prompt's accept button gives the text typed).
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal static class FormsDialogs
	{
		static readonly object Subscriber = new object();

		internal static void Listen()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, alert) =>
			{
				var builder = new AlertDialog.Builder(Forms.Context).SetTitle(alert.Title).SetMessage(alert.Message);
				if (alert.Accept != null)
				{
					builder.SetPositiveButton(alert.Accept, (sender, e) => alert.SetResult(true));
				}
				builder.SetNegativeButton(alert.Cancel, (sender, e) => alert.SetResult(false)).Show();
			});
			MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, prompt) => new PromptDialog(prompt).Show());
		}

		class PromptDialog : Dialog
		{
			public PromptDialog(PromptArguments prompt) : base(Forms.Context)
			{
				Title = prompt.Title;
				Message = prompt.Message;
				buttons.Add((prompt.Accept, text => prompt.SetResult(text ?? string.Empty)));
				buttons.Add((prompt.Cancel, text => prompt.SetResult(null)));
			}
		}
	}
}
