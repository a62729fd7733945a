// Stands in for Xamarin.Essentials' platform part (SecureStorage, Launcher, Platform), whose
// netstandard build only throws. SecureStorage is kept in a JSON file; Launcher hands each
// address to a settable "browser" and records it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
	public static class SecureStorage
	{
		private static readonly object Gate = new object();

		public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalteLin", "SecureStorage.json");

		public static Task<string> GetAsync(string key)
		{
			lock (Gate)
			{
				Load().TryGetValue(key, out var value);
				return Task.FromResult(value);
			}
		}

		public static Task SetAsync(string key, string value)
		{
			lock (Gate)
			{
				var values = Load();
				values[key] = value;
				Save(values);
			}
			return Task.CompletedTask;
		}

		public static bool Remove(string key)
		{
			lock (Gate)
			{
				var values = Load();
				var removed = values.Remove(key);
				Save(values);
				return removed;
			}
		}

		private static Dictionary<string, string> Load()
		{
			return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
		}

		private static void Save(Dictionary<string, string> values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
		}
	}

	public static class Launcher
	{
		public static Action<Uri> Browser { get; set; }

		public static List<Uri> Opened { get; } = new List<Uri>();

		public static Task OpenAsync(Uri uri)
		{
			Opened.Add(uri);
			Browser?.Invoke(uri);
			return Task.CompletedTask;
		}
	}

	public static class Platform
	{
		public static void Init(object activity, object bundle)
		{
			// SecureStorage and Launcher need nothing from the activity here.
		}

		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
		{
			// No permission request of Essentials is ever pending here.
		}
	}
}
