// Stands in for the Android platform: the phone behind the API stand-in. One UI thread (the main looper), the app's
// resources (Resource class ids, layout and values XML), the activity stack, and a registry of what the phone shows
// (toasts, dialogs, notifications, started services, URLs handed to a browser) that the device and tests read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
	/// <summary>An activity (e.g. the Forms head) that shows and acts on its own screen instead of a view tree.</summary>
	public interface IDeviceScreen
	{
		string Describe();
		/// <summary>Runs a device command (tap, type, dialog, ...) on this screen; false when it does not know the target.</summary>
		bool Command(string verb, string target, string text);
	}

	/// <summary>The main looper: one UI thread running posted work in order, and the SynchronizationContext of that thread, so an
	/// await in UI code comes back to it. A UI thread blocked on a task (GetAwaiter().GetResult(), which the screens do while a
	/// request answers) does not deadlock: await continuations posted while it waits run on the thread pool instead.</summary>
	public class UiLoop : SynchronizationContext
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		readonly ConcurrentQueue<Continuation> waiting = new ConcurrentQueue<Continuation>();
		readonly Thread thread;
		int busy;
		DateTime busySince;
		internal DateTime LastWork = DateTime.UtcNow;

		sealed class Continuation
		{
			public Action Work; int claimed;
			public bool Claim() => Interlocked.Exchange(ref claimed, 1) == 0;
			public bool Claimed => Volatile.Read(ref claimed) == 1;
		}

		public UiLoop()
		{
			thread = new Thread(Run) { IsBackground = true, Name = "main" };
			thread.Start();
			new Thread(Watch) { IsBackground = true, Name = "main-watch" }.Start();
		}

		void Run()
		{
			SetSynchronizationContext(this);
			foreach (var work in queue.GetConsumingEnumerable())
			{
				busySince = DateTime.UtcNow;
				Interlocked.Increment(ref busy);
				try { work(); }
				catch (Exception e) { Phone.Crash(e); }
				finally { Interlocked.Decrement(ref busy); LastWork = DateTime.UtcNow; }
			}
		}

		void Watch()
		{
			while (true)
			{
				Thread.Sleep(50);
				while (waiting.TryPeek(out var done) && done.Claimed) waiting.TryDequeue(out _);
				if (waiting.IsEmpty || busy == 0 || (DateTime.UtcNow - busySince).TotalMilliseconds < 100 || (thread.ThreadState & ThreadState.WaitSleepJoin) == 0) continue;
				while (waiting.TryDequeue(out var c))
					if (c.Claim()) ThreadPool.QueueUserWorkItem(_ => { try { c.Work(); } catch (Exception e) { Phone.Crash(e); } });
			}
		}

		public bool IsCurrent => Thread.CurrentThread == thread;
		public bool Idle => queue.Count == 0 && busy == 0;
		public void Enqueue(Action a) { LastWork = DateTime.UtcNow; queue.Add(a); }

		public override void Post(SendOrPostCallback d, object state)
		{
			var c = new Continuation { Work = () => d(state) };
			waiting.Enqueue(c);
			Enqueue(() => { if (c.Claim()) c.Work(); });
		}

		public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
		public override SynchronizationContext CreateCopy() => this;

		/// <summary>Runs the action on the UI thread and waits for it (a minute at most); its exception is thrown here.</summary>
		public void Invoke(Action a)
		{
			if (IsCurrent) { a(); return; }
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Enqueue(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
				if (!done.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("the UI thread has been blocked for a minute");
			}
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}
	}

	public class ShownNotification
	{
		public int Id; public string Title, Text; public Notification Notification;
		public override string ToString() => $"#{Id} {Title}: {Text}";
	}

	public static class Phone
	{
		public static readonly UiLoop Ui = new UiLoop();
		static int requests;
		static Phone() { DiagnosticListener.AllListeners.Subscribe(new HttpWatch()); }

		/// <summary>Counts the app's HTTP requests in flight, so Settle can wait for their answers too.</summary>
		sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
		{
			public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
			public void OnNext(KeyValuePair<string, object> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { Interlocked.Decrement(ref requests); Ui.LastWork = DateTime.UtcNow; }
			}
			public void OnError(Exception e) { }
			public void OnCompleted() { }
		}
		static Assembly app;
		static Dictionary<string, int> ids;
		static Dictionary<int, string> idNames;

		public static readonly List<string> Toasts = new List<string>();
		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		public static readonly List<ShownNotification> Notifications = new List<ShownNotification>();
		public static readonly List<Service> Services = new List<Service>();
		public static readonly List<string> BrowserUrls = new List<string>();
		public static readonly List<Intent> OtherIntents = new List<Intent>();
		public static readonly List<Exception> Crashes = new List<Exception>();
		internal static readonly List<Activity> Stack = new List<Activity>();
		public static Application Application { get; internal set; }
		/// <summary>The activity waiting for an answer from outside the app (e.g. an image picker), with its request code.</summary>
		public static (Activity Caller, int RequestCode, Intent Intent)? WaitingForResult { get; internal set; }
		internal static readonly ConcurrentDictionary<string, string> Images = new ConcurrentDictionary<string, string>();

		/// <summary>Puts an image file in the media provider; returns the content URI a document picker gives for it.</summary>
		public static Android.Net.Uri AddImage(string path)
		{
			var id = (Images.Count + 1000).ToString();
			Images[id] = Path.GetFullPath(path);
			return Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/image%3A" + id);
		}

		internal static string ImageId(Android.Net.Uri uri)
		{
			var last = uri.PathSegments.LastOrDefault();
			return last == null ? null : uri.Path.Contains("/document/") ? last.Substring(last.IndexOf(':') + 1) : uri.Path.StartsWith("/external/images/media/") ? last : null;
		}

		/// <summary>The outside activity answers the waiting one (OnActivityResult, on the UI thread).</summary>
		public static void AnswerResult(Result result, Intent data)
		{
			var w = WaitingForResult ?? throw new InvalidOperationException("no activity is waiting for a result");
			WaitingForResult = null;
			Ui.Invoke(() => { w.Caller.DoResult(w.RequestCode, result, data); w.Caller.DoResume(); });
		}

		/// <summary>The app assembly (the one holding the generated Resource class and the activities).</summary>
		public static Assembly App
		{
			get => app;
			set { app = value; ids = null; idNames = null; values = null; types.Clear(); }
		}

		/// <summary>The app's Resources folder (layout/, values/); found next to the app assembly or above it when not set.</summary>
		public static string ResourceDir { get; set; }

		public static Activity CurrentActivity { get { lock (Stack) return Stack.LastOrDefault(a => !a.IsFinishing); } }
		public static IReadOnlyList<Activity> Activities { get { lock (Stack) return Stack.ToList(); } }

		public static void Crash(Exception e)
		{
			lock (Crashes) Crashes.Add(e);
			Console.Error.WriteLine("CRASH: " + e);
		}

		public static void Record<T>(List<T> list, T item) { lock (list) list.Add(item); }

		/// <summary>Waits until the UI thread has had no work and no HTTP request was open for quietMs (or maxMs passed).</summary>
		public static void Settle(int quietMs = 300, int maxMs = 15000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(maxMs);
			while (DateTime.UtcNow < end)
			{
				if (Ui.Idle && Volatile.Read(ref requests) <= 0 && (DateTime.UtcNow - Ui.LastWork).TotalMilliseconds >= quietMs) return;
				Thread.Sleep(20);
			}
		}

		/// <summary>Forgets everything shown and every activity (for a fresh start).</summary>
		public static void Reset()
		{
			Ui.Invoke(() =>
			{
				lock (Stack) Stack.Clear();
				foreach (var l in new System.Collections.IList[] { Toasts, Dialogs, Notifications, Services, BrowserUrls, OtherIntents, Crashes })
					lock (l) l.Clear();
				Application = null;
				WaitingForResult = null;
			});
		}

		// ---- resources ----

		internal static Type ResourceClass(string nested)
		{
			var res = App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType("Layout") != null);
			return res?.GetNestedType(nested);
		}

		static IEnumerable<KeyValuePair<string, int>> Constants(string nested)
		{
			var t = ResourceClass(nested);
			if (t == null) yield break;
			foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
				if (f.FieldType == typeof(int)) yield return new KeyValuePair<string, int>(f.Name, (int)f.GetValue(null));
		}

		public static int Id(string name)
		{
			lock (types)
				if (ids == null)
				{
					var table = new Dictionary<string, int>();
					foreach (var kv in Constants("Id")) table[kv.Key] = kv.Value;
					ids = table;
				}
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
					ids[name] = id = 0x7f7f0000 + ids.Count; // an id the Resource class lacks still gets one of its own
				return id;
			}
		}

		public static string IdName(int id)
		{
			if (idNames == null)
			{
				Id("");
				lock (ids) idNames = ids.GroupBy(kv => kv.Value).ToDictionary(g => g.Key, g => g.First().Key);
			}
			lock (ids)
				if (!idNames.TryGetValue(id, out var n))
				{
					n = ids.FirstOrDefault(kv => kv.Value == id).Key;
					if (n != null) idNames[id] = n;
				}
			return idNames.TryGetValue(id, out var name) ? name : null;
		}

		public static string ResourceName(string nested, int id) => Constants(nested).FirstOrDefault(kv => kv.Value == id).Key;

		public static string ResourcesFolder()
		{
			if (ResourceDir != null) return ResourceDir;
			var dir = Path.GetDirectoryName(App?.Location ?? AppContext.BaseDirectory);
			if (Directory.Exists(Path.Combine(dir, "Resources", "layout"))) return ResourceDir = Path.Combine(dir, "Resources");
			for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
				foreach (var sub in new[] { "", "ZalteLin.Droid", "ZalteLin.Droid/src" })
					if (Directory.Exists(Path.Combine(d.FullName, sub, "Resources", "layout")))
						return ResourceDir = Path.Combine(d.FullName, sub, "Resources");
			throw new DirectoryNotFoundException("the app's Resources folder (set Phone.ResourceDir)");
		}

		static XElement values;
		internal static IEnumerable<XElement> Values()
		{
			if (values == null)
			{
				values = new XElement("all");
				var dir = Path.Combine(ResourcesFolder(), "values");
				if (Directory.Exists(dir))
					foreach (var f in Directory.GetFiles(dir, "*.xml")) values.Add(XDocument.Load(f).Root.Elements());
			}
			return values.Elements();
		}

		/// <summary>Resolves "@string/x" and plain text.</summary>
		internal static string Text(string value)
		{
			if (value == null || !value.StartsWith("@string/")) return value;
			var name = value.Substring(8);
			return Values().FirstOrDefault(e => e.Name.LocalName == "string" && (string)e.Attribute("name") == name)?.Value ?? value;
		}

		internal static string[] StringArray(int id)
		{
			var name = ResourceName("Array", id) ?? throw new Content.Res.Resources.NotFoundException("array 0x" + id.ToString("x"));
			var e = Values().FirstOrDefault(x => x.Name.LocalName.EndsWith("array") && (string)x.Attribute("name") == name)
				?? throw new Content.Res.Resources.NotFoundException("array " + name);
			return e.Elements("item").Select(i => Text(i.Value)).ToArray();
		}

		internal static XElement Layout(int id)
		{
			var name = ResourceName("Layout", id) ?? throw new Views.InflateException("no layout 0x" + id.ToString("x"));
			var dir = Path.Combine(ResourcesFolder(), "layout");
			var file = Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
				?? throw new Views.InflateException("no layout file " + name);
			return XDocument.Load(file).Root;
		}

		/// <summary>Finds a view class named in a layout: a .NET full name, a Java-style lowercase name, or a bare Android widget name.</summary>
		static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
		internal static Type ViewType(string name) => types.GetOrAdd(name, FindViewType);

		static Type FindViewType(string name)
		{
			var names = name.Contains(".") ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
			if (App != null)
				foreach (var r in App.GetReferencedAssemblies())
					try { Assembly.Load(r); } catch (IOException) { }
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var n in names)
				foreach (var a in assemblies)
				{
					var t = a.GetType(n, false, false);
					if (t != null) return t;
				}
			foreach (var a in new[] { App, typeof(Phone).Assembly }.Concat(assemblies).Where(a => a != null && !a.IsDynamic).Distinct())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				var t = types.FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase) && typeof(Views.View).IsAssignableFrom(x));
				if (t != null) return t;
			}
			throw new Views.InflateException("Binary XML: Error inflating class " + name);
		}
	}
}
