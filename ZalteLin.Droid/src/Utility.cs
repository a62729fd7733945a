/*
 * Android helpers: a display density factor and a settings page URI whose path depends on the UI
 * language.
 */
using System;
using System.Globalization;
using Android.Content;

namespace ZalteLin.Droid
{
	public static class Utility
	{
		public static double DP(Context context)
		{
			var densityDpi = (int)context.Resources.DisplayMetrics.DensityDpi;
			// 160 dpi is the baseline, so 480 dpi gives 3.0.
			return densityDpi / 160.0;
		}

		/// <summary>
		/// Url is a format string whose {0} gets the path. Returns null for a null or empty Url, or
		/// when the result is not a valid URI.
		/// </summary>
		public static Uri CreateCultureSpecificSettingsUri(string Url)
		{
			try
			{
				var urlString = string.Empty;

				if (!string.IsNullOrEmpty(Url))
				{
					var twoLetterLanguageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
					if (twoLetterLanguageCode.Equals("en"))
					{
						urlString = string.Format(Url, twoLetterLanguageCode + "/settings/");
					}
					else if (twoLetterLanguageCode.Equals("fr"))
					{
						urlString = string.Format(Url, twoLetterLanguageCode + "/parametres/");
					}
					else if (twoLetterLanguageCode.Equals("nl"))
					{
						// Dutch gets no language prefix; any language other than en, fr or nl
						// falls back to the English path.
						urlString = string.Format(Url, "instellingen/");
					}
					else
					{
						urlString = string.Format(Url, "en/settings/");
					}


					return new Uri(urlString);
				}
			}
			catch (UriFormatException e)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
			}

			return null;
		}
	}
}
