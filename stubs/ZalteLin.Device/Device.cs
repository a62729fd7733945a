// Stands in for an Android phone running the 002 app: it starts the app on the Mono.Android stand-in and acts as its user
// (tap, type, back, open a link, the browser step of a sign-in, answering dialogs, a push, the boot), and prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace ZalteLin.Device
{
	public class Device
	{
		int toastsSeen, intentsSeen;

		/// <summary>A phone with this app installed; resourceDir is the app's Resources folder (found by itself when null).</summary>
		public Device(Assembly app, string resourceDir = null)
		{
			Phone.Reset();
			Phone.App = app;
			Phone.ResourceDir = resourceDir;
			// a phone always has its documents folder (on Linux it is $HOME/Documents, and the app is given "" while that is missing)
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
		}

		public Activity CurrentActivity => Phone.CurrentActivity;
		public IReadOnlyList<string> Toasts { get { lock (Phone.Toasts) return Phone.Toasts.ToList(); } }
		public IReadOnlyList<Dialog> Dialogs { get { lock (Phone.Dialogs) return Phone.Dialogs.ToList(); } }
		public IReadOnlyList<ShownNotification> Notifications { get { lock (Phone.Notifications) return Phone.Notifications.ToList(); } }
		public IReadOnlyList<Service> Services { get { lock (Phone.Services) return Phone.Services.ToList(); } }
		public IReadOnlyList<string> BrowserUrls { get { lock (Phone.BrowserUrls) return Phone.BrowserUrls.ToList(); } }
		public IReadOnlyList<Exception> Crashes { get { lock (Phone.Crashes) return Phone.Crashes.ToList(); } }

		/// <summary>Creates the [Application] class, then starts the MainLauncher activity.</summary>
		public void Start()
		{
			Launcher.StartApplication();
			Launcher.StartMain();
			Settle();
		}

		/// <summary>The phone has just booted: the app's process starts for BOOT_COMPLETED (its [Application] class with what
		/// that starts, and no activity), then the broadcast goes to the receivers that take it. Returns those receivers.</summary>
		public List<Type> Boot()
		{
			Launcher.StartApplication();
			var receivers = Launcher.Broadcast(new Intent(Intent.ActionBootCompleted));
			Settle();
			return receivers;
		}

		/// <summary>A push for the app arrives through Firebase, its data entry "json" holding this JSON.</summary>
		public void Push(string json)
		{
			Firebase.Messaging.FirebaseMessaging.Deliver(new Dictionary<string, string> { ["json"] = json });
			Settle();
		}

		public void Settle(int quietMs = 600) => Phone.Settle(quietMs);

		public void Wait(int ms = 1000)
		{
			Thread.Sleep(ms);
			Settle();
		}

		/// <summary>Waits (up to timeoutMs) until the condition holds, checked on the UI thread.</summary>
		public bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (true)
			{
				bool ok = false;
				Phone.Ui.Invoke(() => ok = condition());
				if (ok) { Settle(); return true; }
				if (DateTime.UtcNow > end) return false;
				Thread.Sleep(50);
			}
		}

		public bool WaitForActivity(string name, int timeoutMs = 15000) => WaitFor(() => CurrentActivity?.GetType().Name == name, timeoutMs);

		/// <summary>A shown view of the current screen, by id name ("name" or "name:2" for the second), else by its text;
		/// "parent/3" is the third shown child of the view with id parent.</summary>
		public View Find(string target)
		{
			View found = null;
			Phone.Ui.Invoke(() =>
			{
				var name = target; int nth = 1;
				int colon = target.LastIndexOf(':');
				if (colon > 0 && int.TryParse(target.Substring(colon + 1), out var n)) { name = target.Substring(0, colon); nth = n; }
				var shown = Shown(CurrentActivity?.ContentView).ToList();
				int slash = name.LastIndexOf('/');
				if (slash > 0 && int.TryParse(name.Substring(slash + 1), out var child))
				{
					// "parent/N": the Nth shown child of a view (for views made in code with neither id nor text)
					var parent = shown.OfType<ViewGroup>().FirstOrDefault(v => v.Id != -1 && Phone.IdName(v.Id) == name.Substring(0, slash));
					found = parent == null ? null : Enumerable.Range(0, parent.ChildCount).Select(parent.GetChildAt).Where(shown.Contains).Skip(child - 1).FirstOrDefault();
					return;
				}
				found = shown.Where(v => v.Id != -1 && Phone.IdName(v.Id) == name).Skip(nth - 1).FirstOrDefault()
					?? shown.Where(v => v is TextView t && t.Text == name).Skip(nth - 1).FirstOrDefault();
			});
			return found;
		}

		T On<T>(string target, Func<View, T> act)
		{
			var view = Find(target) ?? throw new ArgumentException("no shown view " + target + " on " + CurrentActivity?.GetType().Name);
			T result = default;
			Phone.Ui.Invoke(() => result = act(view));
			Settle();
			return result;
		}

		bool Screen(string verb, string target, string text)
		{
			bool done = false;
			if (CurrentActivity is IDeviceScreen s) Phone.Ui.Invoke(() => done = s.Command(verb, target, text));
			if (done) Settle();
			return done;
		}

		/// <summary>A command that only the shown screen knows (the Forms head: draw a pattern, send its web view to an address).</summary>
		public bool Command(string verb, string target, string text = null) => Screen(verb, target, text);

		/// <summary>A finger's tap: down and up on the view (its touch handlers first, then its click).</summary>
		public void Tap(string target)
		{
			if (Screen("tap", target, null)) return;
			On(target, v =>
			{
				if (!v.Enabled) throw new InvalidOperationException(target + " is not enabled");
				v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down));
				return v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up));
			});
		}

		/// <summary>Holds a finger on the view for ms before lifting it.</summary>
		public void Hold(string target, int ms)
		{
			var v = Find(target) ?? throw new ArgumentException("no shown view " + target);
			Phone.Ui.Invoke(() => { v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down)); v.PerformLongClick(); });
			Thread.Sleep(ms);
			Phone.Ui.Invoke(() => v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up)));
			Settle();
		}

		/// <summary>Replaces the text of a text field; on a spinner, picks the entry with that text.</summary>
		public void Type(string target, string text)
		{
			if (Screen("type", target, text)) return;
			On(target, v =>
			{
				if (v is IDeviceScreen ds && ds.Command("type", target, text)) return true;
				if (v is Spinner sp)
				{
					var pos = Enumerable.Range(0, sp.Adapter.Count).First(i => sp.Adapter.GetItem(i).ToString() == text);
					sp.SetSelection(pos);
				}
				else ((TextView)v).Text = text;
				return true;
			});
		}

		/// <summary>The back key; while an outside activity (a picker) is open for the app, it closes that one (RESULT_CANCELED).</summary>
		public void Back()
		{
			if (Phone.WaitingForResult != null) Phone.AnswerResult(Result.Canceled, null);
			else if (!Screen("back", null, null)) Launcher.Back();
			Settle();
		}

		/// <summary>In the picker the app opened (ACTION_GET_CONTENT), picks this image file.</summary>
		public void Pick(string file)
		{
			Phone.AnswerResult(Result.Ok, new Intent().SetData(Phone.AddImage(file)));
			Settle();
		}

		/// <summary>Presses a dialog button by its text (input: a value the dialog takes, e.g. "14:30" for a time picker).</summary>
		public bool Dialog(string button, string input = null)
		{
			if (Screen("dialog", button, input)) return true;
			var d = Dialogs.LastOrDefault(x => x.Buttons.Contains(button, StringComparer.OrdinalIgnoreCase));
			bool done = false;
			if (d != null) Phone.Ui.Invoke(() => done = d.Answer(button, input));
			Settle();
			return done;
		}

		/// <summary>Taps a shown notification: its content intent is sent (and an auto-cancel notification goes away).</summary>
		public void TapNotification(int id)
		{
			var n = Notifications.LastOrDefault(x => x.Id == id) ?? throw new ArgumentException("no notification #" + id);
			if (n.Notification.AutoCancel) lock (Phone.Notifications) Phone.Notifications.Remove(n);
			n.Notification.ContentIntent?.Send();
			Settle();
		}

		/// <summary>A link tapped outside the app (e.g. a deep link): ACTION_VIEW for the uri.</summary>
		public void Open(string uri)
		{
			var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable);
			Application.Context.StartActivity(intent);
			Settle();
		}

		/// <summary>The browser loads the last URL the app sent it. A redirect goes on as a browser does (the host in lower case):
		/// to the app when one of its intent filters takes it, else the browser stays there. Returns where the browser ended.</summary>
		public string FollowBrowser()
		{
			var url = BrowserUrls.LastOrDefault() ?? throw new InvalidOperationException("no URL was sent to the browser");
			using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
			for (int hops = 0; hops < 10; hops++)
			{
				var response = http.GetAsync(url).GetAwaiter().GetResult();
				var location = response.Headers.Location;
				if ((int)response.StatusCode / 100 != 3 || location == null) return url + " (" + (int)response.StatusCode + ")";
				var next = new Uri(new Uri(url), location);
				url = next.Scheme + "://" + next.Authority + next.PathAndQuery + next.Fragment;
				if (next.Scheme != "http" && next.Scheme != "https" || Launcher.Resolve(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url))) != null)
				{
					Open(url);
					return url;
				}
				Phone.Record(Phone.BrowserUrls, url);
			}
			return url;
		}

		static IEnumerable<View> Shown(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible) yield break;
			yield return v;
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					foreach (var c in Shown(g.GetChildAt(i))) yield return c;
		}

		/// <summary>The screen as text: the activity, each shown view with an id or a text, then what the phone shows besides.</summary>
		public string Screen()
		{
			var sb = new StringBuilder();
			Phone.Ui.Invoke(() =>
			{
				var a = CurrentActivity;
				sb.AppendLine("== " + (a == null ? "(no activity)" : a.GetType().Name));
				if (a is IDeviceScreen s) sb.AppendLine(s.Describe());
				else Describe(a?.ContentView, 1, sb);
			});
			var toasts = Toasts;
			foreach (var t in toasts.Skip(toastsSeen)) sb.AppendLine("toast: " + t);
			toastsSeen = toasts.Count;
			List<Intent> intents;
			lock (Phone.OtherIntents) intents = Phone.OtherIntents.Skip(intentsSeen).ToList();
			intentsSeen += intents.Count;
			foreach (var i in intents) sb.AppendLine("intent: " + i + (i.Action == Intent.ActionChooser ? " " + i.GetParcelableExtra(Intent.ExtraIntent) : ""));
			if (Phone.WaitingForResult is var (caller, code, _)) sb.AppendLine($"waiting: {caller.GetType().Name} for request {code} (pick <file> | back)");
			foreach (var d in Dialogs.Where(d => d.Context == CurrentActivity || d.Context is not Activity)) sb.AppendLine("dialog: " + d);
			foreach (var n in Notifications) sb.AppendLine("notification: " + n);
			foreach (var s in Services) sb.AppendLine("service: " + s);
			foreach (var u in BrowserUrls.TakeLast(1)) sb.AppendLine("browser: " + u);
			foreach (var c in Crashes) sb.AppendLine("crash: " + c.GetType().Name + ": " + c.Message);
			return sb.ToString();
		}

		static void Describe(View v, int depth, StringBuilder sb)
		{
			if (v == null || v.Visibility != ViewStates.Visible) return;
			var id = v.Id == -1 ? null : Phone.IdName(v.Id);
			var line = new StringBuilder();
			if (v is TextView t)
			{
				if (t.Text.Length > 0) line.Append(" \"" + t.Text.Replace("\n", "\\n") + "\"");
				else if (t.Hint != null) line.Append(" hint \"" + t.Hint + "\"");
			}
			if (v is CompoundButton cb) line.Append(cb.Checked ? " [x]" : " [ ]");
			if (v is Spinner sp && sp.SelectedItem != null) line.Append(" \"" + sp.SelectedItem + "\"");
			if (v is IDeviceScreen ds) line.Append(" " + ds.Describe());
			if (!v.Enabled) line.Append(" disabled");
			bool print = id != null || line.Length > 0;
			if (print) sb.AppendLine(new string(' ', 2 * depth) + (id ?? "-") + " " + v.GetType().Name + line);
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++) Describe(g.GetChildAt(i), print ? depth + 1 : depth, sb);
		}
	}
}
