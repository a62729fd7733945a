using Android.Graphics;

namespace ZalteLin.Droid
{
	public static class BitmapHelper
	{
		/// <summary>
		/// Reads an image file and scales it to the given size; null when the file can't be read.
		/// </summary>
		public static Bitmap LoadAndResizeBitmap(string fileName, int width, int height)
		{
			Bitmap bitmap = BitmapFactory.DecodeFile(fileName);
			if (bitmap == null)
				return null;
			return Bitmap.CreateScaledBitmap(bitmap, width, height, true);
		}
	}
}
