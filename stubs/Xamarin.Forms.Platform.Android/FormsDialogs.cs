// Part of the Xamarin.Forms Android platform stand-in: the pages' alerts and prompts, shown as
// dialogs that stay open until a button of theirs is pressed.
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public static class FormsDialogs
	{
		static readonly object Subscriber = new object();
		static readonly List<object> open = new List<object>();

		/// <summary>The open dialogs (AlertArguments or PromptArguments), the newest last.</summary>
		public static IReadOnlyList<object> Open
		{
			get { lock (open) return open.ToArray(); }
		}

		internal static void Listen()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, alert) => Add(alert));
			MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, prompt) => Add(prompt));
		}

		/// <summary>Presses the button with this text on the newest dialog; a prompt's accept button gives the text typed.</summary>
		public static bool Answer(string button, string text = null)
		{
			object dialog;
			lock (open)
			{
				if (open.Count == 0)
				{
					return false;
				}
				dialog = open[open.Count - 1];
			}
			if (dialog is AlertArguments alert && (button == alert.Accept || button == alert.Cancel))
			{
				Remove(dialog);
				alert.SetResult(button == alert.Accept);
				return true;
			}
			if (dialog is PromptArguments prompt && (button == prompt.Accept || button == prompt.Cancel))
			{
				Remove(dialog);
				prompt.SetResult(button == prompt.Accept ? text ?? string.Empty : null);
				return true;
			}
			return false;
		}

		static void Add(object dialog)
		{
			lock (open) open.Add(dialog);
		}

		static void Remove(object dialog)
		{
			lock (open) open.Remove(dialog);
		}
	}
}
