// Stands in for the Android platform API: Android.Views (views that hold their state and raise their events, view groups,
// the layout inflater that builds views from the app's layout XML, key and touch events, the window).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17, Start = 8388611, End = 8388613 }
	public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
	public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }
	public enum Keycode { Unknown = 0, Back = 4, VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Enter = 66, Headsethook = 79 }
	[Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000, DismissKeyguard = 0x400000 }

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message) { }
	}

	public interface IViewParent { }

	public class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;
		public MotionEvent(MotionEventActions action, float x = 0, float y = 0) { Action = action; this.x = x; this.y = y; }
		public MotionEventActions Action { get; }
		public float GetX() => x;
		public float GetY() => y;
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public int RepeatCount { get; set; }
		public void StartTracking() { }
	}

	public class Window : Java.Lang.Object
	{
		public WindowManagerFlags Flags { get; private set; }
		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
	}

	public class View : Java.Lang.Object
	{
		ViewStates visibility;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs == null) return;
			var id = attrs.GetAttributeValue(LayoutInflater.Ns, "id");
			if (id != null) Id = Phone.Id(id.Substring(id.IndexOf('/') + 1));
			switch (attrs.GetAttributeValue(LayoutInflater.Ns, "visibility"))
			{
				case "gone": visibility = ViewStates.Gone; break;
				case "invisible": visibility = ViewStates.Invisible; break;
			}
			if (attrs.GetAttributeValue(LayoutInflater.Ns, "enabled") == "false") Enabled = false;
			if (attrs.GetAttributeValue(LayoutInflater.Ns, "clickable") is string c) Clickable = c == "true";
			if (attrs.GetAttributeValue(LayoutInflater.Ns, "background") is string bg) Background = new Drawable(bg);
			if (attrs.GetAttributeValue(LayoutInflater.Ns, "tag") is string tag) Tag = Java.Lang.Object.Wrap(tag);
		}
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }
		public int Id { get; set; } = -1;
		public IViewParent Parent { get; internal set; }
		public Java.Lang.Object Tag { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool Focusable { get; set; }
		public float Alpha { get; set; } = 1;
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public int ScrollY { get; set; }
		public int ScrollX { get; set; }
		public TextAlignment TextAlignment { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Drawable Background { get; set; }
		/// <summary>No layout pass runs here: a view is as big as its layout parameters say, else the screen (1080 x 1920).</summary>
		public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : 1080;
		public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : 1920;

		public ViewStates Visibility
		{
			get => visibility;
			set
			{
				// a view that comes into sight gets a layout pass, as the phone lays out what it shows
				if (value == ViewStates.Visible && visibility != ViewStates.Visible && this is ViewGroup g) Phone.Ui.Enqueue(() => g.LayoutPass());
				visibility = value;
			}
		}

		/// <summary>Visible itself and inside visible parents.</summary>
		public bool IsShown => visibility == ViewStates.Visible && (Parent is not View p || p.IsShown);

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;

		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetBackgroundResource(int resid) => Background = new Drawable("drawable/" + Phone.ResourceName("Drawable", resid));
		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
		IOnTouchListener touchListener;

		public virtual bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}
		public bool CallOnClick() => PerformClick();

		public bool PerformLongClick()
		{
			if (LongClick == null) return false;
			var e = new LongClickEventArgs(true);
			LongClick(this, e);
			return e.Handled;
		}

		/// <summary>Delivers a touch as Android does: to the touch listener or Touch handlers first; a touch they leave unhandled reaches the view (an Up is a click).</summary>
		public bool DispatchTouchEvent(MotionEvent e)
		{
			// A disabled view gives false in this stub, unlike Android, where a disabled clickable
			// view still consumes the touch without responding.
			if (!Enabled) return false;
			if (touchListener != null && touchListener.OnTouch(this, e)) return true;
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled) return true;
			}
			// An Up raises Click here even when the view is not clickable, unlike Android, which
			// clicks only clickable views.
			if (e.Action == MotionEventActions.Up) return PerformClick();
			return Clickable;
		}

		public bool Post(Action action) { Phone.Ui.Enqueue(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler().PostDelayed(action, delayMillis);
		public void Invalidate() { }
		public void RequestLayout() { }
		/// <summary>
		/// Always true in this stub, unlike Android, which gives false when the view cannot take
		/// focus.
		/// </summary>
		public bool RequestFocus() => true;

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
		public View FindViewById(int id) => id == -1 ? null : Find(id);
		internal virtual View Find(int id) => Id == id ? this : null;

		protected virtual void OnFinishInflate() { }
		internal void FinishInflate() => OnFinishInflate();
		/// <summary>
		/// AddView and RemoveView here do not call these hooks, unlike Android, which calls them as
		/// a view joins or leaves an attached window.
		/// </summary>
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
		public interface IOnClickListener : IJavaObject { void OnClick(View v); }

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public override string ToString() => GetType().Name + (Id != -1 ? " " + Phone.IdName(Id) : "");
	}

	public abstract class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		protected ViewGroup(Context context) : base(context) { }
		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
		public int IndexOfChild(View child) => children.IndexOf(child);

		public void AddView(View child) => AddView(child, -1, child.LayoutParameters);
		public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
		public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
		public void AddView(View child, int width, int height) => AddView(child, -1, DefaultLayoutParams(width, height));
		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			// Java.Lang.Exception here, unlike Android, which throws IllegalStateException with
			// this message.
			if (child.Parent != null) throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = @params ?? DefaultLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			child.Parent = this;
			if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
			OnViewAdded(child);
		}

		public void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }
		public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));
		public void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }

		protected virtual void OnViewAdded(View child) { }
		protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

		/// <summary>OnLayout on this group and the groups inside it (the size each view reports).</summary>
		internal void LayoutPass()
		{
			if (!IsShown) return;
			// Every group is laid out at 0,0 with its reported size, unlike Android, where l and t
			// give its place inside the parent.
			OnLayout(true, 0, 0, Width, Height);
			foreach (var c in children.ToArray()) if (c is ViewGroup g) g.LayoutPass();
		}
		internal virtual LayoutParams DefaultLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

		internal override View Find(int id)
		{
			if (Id == id) return this;
			foreach (var c in children)
			{
				var v = c.Find(id);
				if (v != null) return v;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
			}
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	/// <summary>Builds views from the app's layout XML (Resources/layout/*.xml): Android widgets by their short name, other views by
	/// full class name through their (Context, IAttributeSet) constructor; ids from the app's Resource.Id; OnFinishInflate called
	/// on each view once its children are in, as Android does.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		public const string Ns = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		public LayoutInflater(Context context) { this.context = context; }
		public static LayoutInflater From(Context context) => (context as App.Activity)?.LayoutInflater ?? new LayoutInflater(context);
		public Context Context => context;

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var xml = Phone.Layout(resource);
			if (xml.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				Children(xml, root);
				return root;
			}
			var view = Create(xml);
			var lp = Params(xml, root);
			if (root != null && attachToRoot) { root.AddView(view, lp); return root; }
			if (root != null) view.LayoutParameters = lp;
			return view;
		}

		View Create(XElement e)
		{
			var name = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
			var type = Phone.ViewType(name);
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
				?? throw new InflateException("Binary XML: Error inflating class " + name + ": no (Context, IAttributeSet) constructor");
			View view;
			try { view = (View)ctor.Invoke(new object[] { context, new XmlAttributes(e) }); }
			catch (System.Reflection.TargetInvocationException x) { throw new InflateException("Binary XML: Error inflating class " + name + ": " + x.InnerException.Message); }
			if (view is ViewGroup g) Children(e, g);
			view.FinishInflate();
			return view;
		}

		void Children(XElement parent, ViewGroup group)
		{
			foreach (var e in parent.Elements())
			{
				// The tag is dropped in this stub, unlike Android, which gives focus to the
				// enclosing view.
				if (e.Name.LocalName == "requestFocus") continue;
				if (e.Name.LocalName == "include")
				{
					var layout = (string)e.Attribute("layout");
					int n = group.ChildCount;
					var v = Inflate((int)Phone.ResourceClass("Layout").GetField(layout.Substring(layout.IndexOf('/') + 1)).GetValue(null), group, true);
					// Only the include's id is applied here; Android also lets layout_width and
					// layout_height on the include override the included root's.
					if (e.Attribute(XName.Get("id", Ns)) is XAttribute id && group.ChildCount > n) group.GetChildAt(group.ChildCount - 1).Id = Phone.Id(id.Value.Substring(id.Value.IndexOf('/') + 1));
					continue;
				}
				group.AddView(Create(e), Params(e, group));
			}
		}

		static int Size(string value)
		{
			switch (value)
			{
				case null:
				case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
				case "match_parent":
				case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
			}
			var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
			// The unit is dropped in this stub: "16dp" gives 16, unlike Android, which scales by
			// density (2 here, so 32 pixels).
			return float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? (int)f : ViewGroup.LayoutParams.WrapContent;
		}

		static ViewGroup.LayoutParams Params(XElement e, ViewGroup parent)
		{
			int w = Size((string)e.Attribute(XName.Get("layout_width", Ns))), h = Size((string)e.Attribute(XName.Get("layout_height", Ns)));
			// Only width, height and weight are read here; layout margins in the XML are not
			// applied, unlike Android.
			var lp = parent?.DefaultLayoutParams(w, h) ?? new ViewGroup.MarginLayoutParams(w, h);
			if (lp is Widget.LinearLayout.LayoutParams ll && float.TryParse((string)e.Attribute(XName.Get("layout_weight", Ns)), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var weight))
				ll.Weight = weight;
			return lp;
		}

		sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
		{
			readonly XElement e;
			public XmlAttributes(XElement e) { this.e = e; }
			public int AttributeCount => e.Attributes().Count();
			public string GetAttributeValue(string namespaceUri, string name) =>
				e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
}
