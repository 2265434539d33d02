using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.Analyzer
{
	/// <summary>
	/// A definition of junk. A folder (non-existing folders are skipped) to check and
	/// a search pattern for the folder.
	/// </summary>
	public class JunkSearchRule
	{
		/// <summary>
		/// Gets all paths to scan
		/// </summary>
		public List<string> Paths { get; private set; }

		/// <summary>
		/// Gets the file search pattern
		/// </summary>
		public string Pattern { get; private set; }

		/// <summary>
		/// Gets the flag if the entire tree (including all subdirectories) should be searched
		/// </summary>
		public bool Recursive { get; private set; }

        /// <summary>
        /// Gets or sets the index of the group this junk belongs to
        /// </summary>
        public uint GroupIndex { get; set; }

        /// <summary>
        /// Gets the flag if the files from the <see cref="Pattern"/> are safe to be deleted
        /// </summary>
        public bool Safe { get; set; }

		/// <summary>
		/// Gets the path to the current user folder 
		/// </summary>
		// ReSharper disable MemberCanBePrivate.Global
		private static string CurrentUser
		{
			// Used as the substring that is swapped for each entry of UsersDirs, so it must match
			// the profile prefix of the rule paths exactly.
			get
			{
				try
				{
					// An unset variable gives null, which is normalised to empty so callers never
					// see null.
					var path = Environment.GetEnvironmentVariable("userprofile");
					return string.IsNullOrEmpty(path) ? string.Empty : path;
				}
				catch (Exception)
				{
					// Reading the environment can throw SecurityException; an empty string keeps
					// the static getter from failing rule construction.
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the path to the AppData\Roaming folder
		/// </summary>
		private static string AppDataDir
		{
			get
			{
				try
				{
					// The roaming AppData root, compared against rule paths to decide whether a
					// rule is per-user.
					var path = Environment.GetEnvironmentVariable("appdata");
					return string.IsNullOrEmpty(path) ? string.Empty : path;
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the path to the AppData\Local folder
		/// </summary>
		private static string LocalAppDataDir
		{
			// Unlike the two properties above, this reads the shell folder rather than an
			// environment variable.
			get
			{
				try
				{
					// An empty result would make StartsWith below true for every path, so every
					// rule would be treated as per-user whenever UsersDirs has entries.
					var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					return string.IsNullOrEmpty(path) ? string.Empty : path;
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}
		// ReSharper restore MemberCanBePrivate.Global

        /// <summary>
		/// The list of users directories (AppData\Local subdirs)
		/// </summary>
		// ReSharper disable InconsistentNaming
		public static List<string> UsersDirs = new List<string>();
		// ReSharper restore InconsistentNaming

		/// <summary>
		/// The constructor for junk definitions.
		/// </summary>
		/// <param name="path">The path to the top folder where the junk should be scanned.
		/// </param>
		/// <param name="pattern">The pattern to search files in the <paramref name="path"/> folder.
		/// </param>
		/// <param name="recursive">Flag that defines if the folder should be recursively searched.
		/// If the flag is false then only the files in the <paramref name="path"/> folder will
		/// be searched for junk.</param>
        /// <param name="groupIndex">The index (order) that this junk should be grouped into</param>
        /// <param name="safe">The flag that gives the program an indication if the junk is actually safe to be removed</param>
		// ReSharper disable once SuggestBaseTypeForParameter
		internal JunkSearchRule(string path, string pattern, bool recursive, uint groupIndex = 0, bool safe = false)
		{
			// Null is turned into empty so the string calls below cannot throw. So is a path that
			// is not a full one: a folder lookup that failed leaves the rule's own part alone
			// ("\Google\Update\Offline", "VMMLogs"), a folder under the drive root or the current one.
			if (!System.IO.Path.IsPathRooted(path) || path.StartsWith(@"\") && !path.StartsWith(@"\\"))
			{
				path = string.Empty;
			}

			// An empty pattern is stored as is; the scanner passes it on to GetFiles.
			if (string.IsNullOrEmpty(pattern))
			{
				pattern = string.Empty;
			}

            GroupIndex = groupIndex;
            Safe = safe;
		    Paths = new List<string>();

			// A rule is per-user only if it lies under a local or roaming AppData root and
			// UsersDirs has already been filled and the profile path is known. Rules are built in static initialisers, so
			// UsersDirs must be set before JunkDefinitions or PrivacyDefinitions is first touched;
			// later changes do not affect them.
			if ((path.StartsWith(LocalAppDataDir, StringComparison.InvariantCultureIgnoreCase)
			     || path.StartsWith(AppDataDir, StringComparison.InvariantCultureIgnoreCase))
			    && UsersDirs.Count > 0 && !string.IsNullOrEmpty(CurrentUser))
			{
				foreach (var userDir in UsersDirs)
				{
					// The current profile prefix is replaced with each user directory, so one rule
					// yields one path per user. Replace is case-sensitive, unlike the StartsWith
					// test above.
					Paths.Add(path.Replace(CurrentUser, userDir));
				}
			}
			else
			{
				// Machine-wide or non-matching paths keep a single entry.
				Paths.Add(path);
			}
			
			Pattern = pattern;
			Recursive = recursive;
		}
	}
}
