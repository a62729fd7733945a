// Stands in for the Android platform API: Android.Widget (layouts, text views, buttons that toggle and check, image views,
// spinners with array adapters, toasts). Views keep their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum ToastLength { Short = 0, Long = 1 }

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs?.GetAttributeValue(LayoutInflater.Ns, "orientation") == "vertical") Orientation = Orientation.Vertical;
		}
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Orientation Orientation { get; set; }
		public GravityFlags Gravity { get; set; }
		public void SetGravity(GravityFlags gravity) => Gravity = gravity;
		/// <summary>
		/// This stub positions no children, whereas Android's LinearLayout places them one after
		/// another along Orientation.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		internal override ViewGroup.LayoutParams DefaultLayoutParams(int width, int height) => new LayoutParams(width, height);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int CheckedRadioButtonId { get; private set; } = -1;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		internal void Checked(RadioButton button)
		{
			foreach (var other in Enumerable.Range(0, ChildCount).Select(GetChildAt).OfType<RadioButton>().Where(b => b != button && b.Checked)) other.Checked = false;
			CheckedRadioButtonId = button.Id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
			public int CheckedId { get; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		internal override ViewGroup.LayoutParams DefaultLayoutParams(int width, int height) => new LayoutParams(width, height);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		internal override ViewGroup.LayoutParams DefaultLayoutParams(int width, int height) => new LayoutParams(width, height);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
		/// <summary>
		/// This stub jumps to the position at once, where Android animates the scroll.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
	}

	public class GridLayout : ViewGroup
	{
		public GridLayout(Context context) : base(context) { }
		public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int ColumnCount { get; set; }
		public int RowCount { get; set; }
	}

	public class CalendarView : FrameLayout
	{
		public CalendarView(Context context) : base(context) { }
		public CalendarView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ViewAnimator : FrameLayout
	{
		public ViewAnimator(Context context) : base(context) { }
		public ViewAnimator(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int DisplayedChild { get; set; }
		/// <summary>
		/// Both animation setters are empty here, so switching views plays no animation; Android
		/// loads and plays the given animation resource.
		/// </summary>
		public void SetInAnimation(Context context, int resourceID) { }
		public void SetOutAnimation(Context context, int resourceID) { }
	}

	public class ViewSwitcher : ViewAnimator
	{
		public ViewSwitcher(Context context) : base(context) { }
		public ViewSwitcher(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>As on Android: the factory makes the two views the switcher flips between.</summary>
		public void SetFactory(IViewFactory factory)
		{
			AddView(factory.MakeView());
			AddView(factory.MakeView());
			GetChildAt(1).Visibility = ViewStates.Gone;
		}

		public View NextView => GetChildAt(1 - DisplayedChild);

		protected void ShowNext()
		{
			DisplayedChild = 1 - DisplayedChild;
			GetChildAt(DisplayedChild).Visibility = ViewStates.Visible;
			GetChildAt(1 - DisplayedChild).Visibility = ViewStates.Gone;
		}

		public interface IViewFactory : IJavaObject { View MakeView(); }
	}

	public class ImageSwitcher : ViewSwitcher
	{
		public ImageSwitcher(Context context) : base(context) { }
		public ImageSwitcher(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void SetImageResource(int resid) { ((ImageView)NextView).SetImageResource(resid); ShowNext(); }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
		public bool Indeterminate { get; set; } = true;
	}

	public class TextView : View
	{
		string text = "";

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs == null) return;
			text = Phone.Text(attrs.GetAttributeValue(LayoutInflater.Ns, "text")) ?? "";
			Hint = Phone.Text(attrs.GetAttributeValue(LayoutInflater.Ns, "hint"));
		}
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>Setting the text raises TextChanged, as Android's text watchers see it.</summary>
		public string Text
		{
			get => text;
			set
			{
				var before = text;
				text = value ?? "";
				TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
			}
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get => new Html.Spanned(text);
			set => Text = value?.ToString();
		}

		public string Hint { get; set; }
		public IMovementMethod MovementMethod { get; set; }
		public GravityFlags Gravity { get; set; }
		public Typeface Typeface { get; private set; } = Typeface.Default;
		public TypefaceStyle TypefaceStyle { get; private set; }
		public Color TextColor { get; private set; } = Color.Black;
		public ColorStateList TextColors => new ColorStateList(TextColor);
		public Color HintTextColor { get; private set; } = Color.Gray;
		public int TextAppearance { get; private set; }
		public int Lines { get; private set; }
		public float TextSize { get; set; } = 14;

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>
		/// The type is ignored here; on Android it decides whether the stored text is spannable or
		/// editable.
		/// </summary>
		public void SetText(string value, BufferType type) => Text = value;
		public void SetTextColor(Color color) => TextColor = color;
		public void SetTextColor(ColorStateList colors) => TextColor = new Color(colors.DefaultColor);
		public void SetHintTextColor(Color color) => HintTextColor = color;
		/// <summary>
		/// This stub only stores the id; Android applies the style's text attributes, such as color
		/// and size.
		/// </summary>
		public void SetTextAppearance(int resId) => TextAppearance = resId;
		public void SetLines(int lines) => Lines = lines;
		public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }

		public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Background = new Drawable("edit_text"); }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Background ??= new Drawable("edit_text"); }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		/// <summary>
		/// This does nothing in the stub; on Android it moves the cursor to the index.
		/// </summary>
		public void SetSelection(int index) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Background = new Drawable("button"); Clickable = true; }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Background ??= new Drawable("button"); Clickable = true; }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public abstract class CompoundButton : Button
	{
		bool isChecked;
		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			isChecked = attrs?.GetAttributeValue(LayoutInflater.Ns, "checked") == "true";
		}

		/// <summary>A change raises CheckedChange.</summary>
		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				OnChecked();
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		internal virtual void OnChecked() { }
		public virtual void Toggle() => Checked = !Checked;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		/// <summary>As on Android: the button toggles first, then its click handlers run.</summary>
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>A radio button only turns on when tapped.</summary>
		public override void Toggle() { if (!Checked) Checked = true; }
		internal override void OnChecked() { if (Checked && Parent is RadioGroup g) g.Checked(this); }
	}

	public class ToggleButton : CompoundButton
	{
		string textOn = "ON", textOff = "OFF";
		public ToggleButton(Context context) : base(context) { Sync(); }
		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			textOn = Phone.Text(attrs?.GetAttributeValue(LayoutInflater.Ns, "textOn")) ?? textOn;
			textOff = Phone.Text(attrs?.GetAttributeValue(LayoutInflater.Ns, "textOff")) ?? textOff;
			Sync();
		}
		/// <summary>As on Android, the text shows TextOn or TextOff for the checked state.</summary>
		public string TextOn { get => textOn; set { textOn = value; Sync(); } }
		public string TextOff { get => textOff; set { textOff = value; Sync(); } }
		internal override void OnChecked() => Sync();
		void Sync() { var t = Checked ? textOn : textOff; if (t != null) Text = t; }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs?.GetAttributeValue(LayoutInflater.Ns, "src") is string src) Drawable = new Drawable(src);
		}
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Drawable { get; private set; }
		public Bitmap Bitmap { get; private set; }
		public ColorStateList ImageTintList { get; set; }
		public ScaleType Scale { get; private set; }
		public void SetImageBitmap(Bitmap bm) { Bitmap = bm; Drawable = bm == null ? null : new Drawable(bm.ToString()); }
		public void SetImageResource(int resId) { Bitmap = null; Drawable = new Drawable("drawable/" + Phone.ResourceName("Drawable", resId)); }
		public void SetImageDrawable(Drawable drawable) { Bitmap = null; Drawable = drawable; }
		public void SetScaleType(ScaleType scaleType) => Scale = scaleType;

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name;
			ScaleType(string name) { this.name = name; }
			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
			public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
			public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
			public override string ToString() => name;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Background = new Drawable("button"); Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Background ??= new Drawable("button"); Clickable = true; }
	}

	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
	}
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
	}

	public class ArrayAdapter : BaseAdapter
	{
		readonly IList<object> items;
		/// <summary>
		/// The context and resource are ignored here; Android's ArrayAdapter inflates each item's
		/// view from the resource.
		/// </summary>
		public ArrayAdapter(Context context, int resource, IList<object> objects) { items = objects; }
		public int DropDownViewResource { get; private set; }
		public override int Count => items.Count;
		public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(items[position]);
		public void SetDropDownViewResource(int resource) => DropDownViewResource = resource;
		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
			new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId).Cast<object>().ToList());
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public abstract int SelectedItemPosition { get; }
		public Java.Lang.Object GetItemAtPosition(int position) => AdapterItem(position);
		public Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : AdapterItem(SelectedItemPosition);
		internal abstract Java.Lang.Object AdapterItem(int position);
		internal void RaiseItemSelected(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, this, position, position));

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AbsSpinner : AdapterView
	{
		ISpinnerAdapter adapter;
		int selected = -1, reported = -1;
		protected AbsSpinner(Context context) : base(context) { }
		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ISpinnerAdapter Adapter
		{
			get => adapter;
			set { adapter = value; selected = value != null && value.Count > 0 ? 0 : -1; reported = -1; Report(); }
		}

		public override int SelectedItemPosition => selected;
		internal override Java.Lang.Object AdapterItem(int position) => adapter?.GetItem(position);

		public void SetSelection(int position) { selected = position; Report(); }

		/// <summary>As on Android, the selection is reported after layout (posted), and only when it changed since the last report.</summary>
		void Report() => Post(() => { if (selected >= 0 && selected != reported) { reported = selected; RaiseItemSelected(selected); } });
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Toast : Java.Lang.Object
	{
		Toast(string text, ToastLength duration) { Text = text; Duration = duration; }
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration) => new Toast(text, duration);
		public static Toast MakeText(Context context, int resId, [GeneratedEnum] ToastLength duration) => new Toast(context.Resources.GetString(resId), duration);
		public void SetText(string s) => Text = s;
		/// <summary>
		/// Nothing appears on screen; instead the text goes to Phone.Record with Phone.Toasts.
		/// </summary>
		public void Show() => Phone.Record(Phone.Toasts, Text);
		/// <summary>
		/// This is empty here, whereas Android's Cancel hides a toast that is showing.
		/// </summary>
		public void Cancel() { }
	}
}
