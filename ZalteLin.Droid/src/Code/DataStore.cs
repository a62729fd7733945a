using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid
{
	/// <summary>
	/// Caches the account's posts, tags and sectors for the pages of the main screen. A null list
	/// means it was not loaded yet (or was cleared by logging out).
	/// </summary>
	public static class DataStore
	{
		public static readonly object SystemPostListLock = new object();
		public static readonly object CutomPostListLock = new object();
		public static readonly object UserTagsListLock = new object();
		public static readonly object UserSectorsListLock = new object();
		public static readonly object HandeldImagesLock = new object();
		public static readonly object HandeldSystemImagesLock = new object();

		public static List<SystemPostSchedulingModle> SystemPosts;
		public static List<PostScheduling> CustomPosts;
		public static List<JS_Tag> UserTags;
		public static List<JS_Sector> UserSectors;

		/// <summary>
		/// Ids of the images being downloaded right now.
		/// </summary>
		public static List<int> currentlyHandeldImages = new List<int>();
		public static List<int> currentlyHandeldSystemImages = new List<int>();

		/// <summary>
		/// Folder of the downloaded images, ending with a separator.
		/// </summary>
		public static string ImageStoragePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "images") + Path.DirectorySeparatorChar;

		/// <summary>
		/// Returns the posts of toAdd that current does not hold yet (matched by system post id).
		/// </summary>
		public static List<SystemPostSchedulingModle> AddPosts(List<SystemPostSchedulingModle> current, List<SystemPostSchedulingModle> toAdd)
		{
			return toAdd.Where(p => !current.Any(c => c.systemPostID == p.systemPostID)).ToList();
		}
	}
}
