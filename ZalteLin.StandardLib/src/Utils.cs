/*
 * Provides base server addresses, switched by a debug flag, plus a blocking HTTP fetch that
 * returns the response body as text, and a linear interpolation helper.
 */
using System;
using System.IO;
using System.Net;

namespace ZalteLin.StandardLib
{
    public static class Utils
    {
		/// <summary>
		/// Both address properties read this mutable static flag, so changing it affects every
		/// later read.
		/// </summary>
		public static bool localDebug = false;

		public static string ServerURL
		{
			get
			{
				if(localDebug == true)
					return "http://localhost:49204/";
				else
					return "https://server.example/";
			}
		}

		public static string ServerURLNoSlash
		{
			get
			{
				if(localDebug == true)
					return "http://localhost:49204";
				else
					return "https://server.example";
			}
		}

		public static string CreateWebRequest(string url, bool isPost = false)
		{
			string ret = null;
			StreamReader reader = null;

			try
			{
				WebRequest webRequest = WebRequest.Create(url);

				if (isPost == true)
				{
					webRequest.Method = "POST";
				}

				var webTask = webRequest.GetResponseAsync();
				// Wait blocks the caller, and a failed request surfaces as an AggregateException,
				// which only the general catch takes.
				webTask.Wait();

				reader = new StreamReader(webTask.Result.GetResponseStream());
				ret = reader.ReadToEnd();
			}
			catch (WebException)
			{
			}
			catch (IOException)
			{
			}
			catch (Exception)
			{
			}
			finally
			{
				if (reader != null)
					reader.Dispose();
			}

			// Null whenever any step threw.
			return ret;
		}

		public static float Lerp(float val1, float val2, float t)
		{
			// t is not clamped: t=0.25 between 2 and 10 gives 1.5+2.5=4, and t=2 extrapolates to
			// 18.
			return (1 - t) * val1 + t * val2;
		}
	}
}
