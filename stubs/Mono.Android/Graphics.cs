// Stands in for the Android platform API: Android.Graphics (colours, bitmaps that hold only their size, typefaces),
// Android.Graphics.Drawables (a background that keeps its tint) and Android.Animation (animators that jump to their end value).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content.Res;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b) { }
		public Color(int r, int g, int b, int a) : this((a << 24) | (r << 16) | (g << 8) | b) { }
		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public int ToArgb() => argb;
		public static implicit operator int(Color c) => c.argb;

		public static Color ParseColor(string colorString)
		{
			var hex = colorString.TrimStart('#');
			// Colour names such as "red" throw ArgumentException here, unlike Android's
			// ParseColor, which also accepts a set of named colours.
			if (colorString[0] != '#' || (hex.Length != 6 && hex.Length != 8)) throw new ArgumentException("Unknown color");
			uint v = uint.Parse(hex, NumberStyles.HexNumber);
			return new Color(unchecked((int)(hex.Length == 6 ? v | 0xFF000000 : v)));
		}

		static Color Of(uint v) => new Color(unchecked((int)v));
		public static Color Black => Of(0xFF000000);
		public static Color White => Of(0xFFFFFFFF);
		public static Color Red => Of(0xFFFF0000);
		public static Color Cyan => Of(0xFF00FFFF);
		public static Color Transparent => Of(0);
		public static Color LightGray => Of(0xFFD3D3D3);
		public static Color Gray => Of(0xFF808080);
		public static Color DarkBlue => Of(0xFF00008B);
		public static Color LightBlue => Of(0xFFADD8E6);
		public static Color CadetBlue => Of(0xFF5F9EA0);
		public override string ToString() => "#" + argb.ToString("X8");
	}

	/// <summary>A bitmap that keeps its size (and the file it came from); no pixels.</summary>
	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height, string source) { Width = width; Height = height; Source = source; }
		public int Width { get; }
		public int Height { get; }
		public string Source { get; }
		public bool IsRecycled { get; private set; }
		public void Recycle() => IsRecycled = true;
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Source);
		public override string ToString() => $"Bitmap {Width}x{Height}" + (Source == null ? "" : " " + Path.GetFileName(Source));
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds;
			public int InSampleSize, OutWidth, OutHeight;
		}

		/// <summary>
		/// Every resource decodes to 96 by 96 here, whatever its image, unlike Android, which reads
		/// the real picture and scales it for the screen density.
		/// </summary>
		public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(96, 96, "drawable/" + Android.StandIn.Phone.ResourceName("Drawable", id));
		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		/// <summary>Reads the size from a PNG, GIF or JPEG header; null when the file is missing or not an image.</summary>
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (!File.Exists(pathName)) return null;
			var size = ImageSize(File.ReadAllBytes(pathName));
			if (size == null) return null;
			// Any InSampleSize divides the size as given, so 3 turns 300 pixels into 100; Android
			// rounds it down to a power of two, which would give 150.
			int sample = Math.Max(1, opts?.InSampleSize ?? 1);
			int w = size.Value.w / sample, h = size.Value.h / sample;
			if (opts != null) { opts.OutWidth = w; opts.OutHeight = h; if (opts.InJustDecodeBounds) return null; }
			return new Bitmap(w, h, pathName);
		}

		static (int w, int h)? ImageSize(byte[] b)
		{
			if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P') return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
			if (b.Length > 10 && b[0] == 'G' && b[1] == 'I') return (b[6] | (b[7] << 8), b[8] | (b[9] << 8));
			if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
				for (int i = 2; i + 9 < b.Length;)
				{
					if (b[i] != 0xFF) return null;
					int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
					i += 2 + len;
				}
			return null;
		}
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		public string Family { get; private set; }
		public TypefaceStyle Style { get; private set; }
		public static Typeface Default => new Typeface { Family = "sans-serif" };
		public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface { Family = familyName, Style = style };
	}

	public class PointF : Java.Lang.Object
	{
		public PointF(float x, float y) { X = x; Y = y; }
		public float X, Y;
	}

	public class ColorFilter : Java.Lang.Object { }
	public class LightingColorFilter : ColorFilter
	{
		/// <summary>
		/// Both arguments are dropped, so a drawable given this filter looks unchanged here, unlike
		/// Android, which multiplies and adds the colours.
		/// </summary>
		public LightingColorFilter(int mul, int add) { }
	}
}

namespace Android.Graphics.Drawables
{
	/// <summary>A background or image: it keeps its tint (and the resource it came from).</summary>
	public class Drawable : Java.Lang.Object
	{
		public Drawable() { }
		internal Drawable(string source) { Source = source; }
		public string Source { get; }
		public ColorStateList TintList { get; private set; }
		public int Alpha { get; set; } = 255;
		public ColorFilter ColorFilter { get; private set; }
		public void SetTint(int tintColor) => TintList = new ColorStateList(tintColor);
		public void SetTintList(ColorStateList tint) => TintList = tint;
		public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
		public Drawable Mutate() => this;
		public override string ToString() => (Source ?? "drawable") + (TintList == null ? "" : " tint " + TintList);
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) : base(color.ToString()) { Color = color; }
		public Color Color { get; }
	}
}

namespace Android.Animation
{
	/// <summary>No frames are drawn: Start reports the end value at once.</summary>
	public class ValueAnimator : Java.Lang.Object
	{
		int[] values;
		public long Duration { get; private set; }
		public Java.Lang.Object AnimatedValue { get; private set; }
		public event EventHandler<AnimatorUpdateEventArgs> Update;
		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values };
		public static ValueAnimator OfArgb(params int[] values) => new ValueAnimator { values = values };
		public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
		public void Start()
		{
			AnimatedValue = Java.Lang.Object.Wrap(values.Last());
			Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
		}

		public class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
			public ValueAnimator Animation { get; }
		}
	}
}
