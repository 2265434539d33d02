/*
 * Keeps a per-user list of boot watch items in a text cache file, one item per line, and counts
 * how often each has been shown so callers can stop repeating them. Each public method loads the
 * file, merges the given items by == comparison and writes the whole list back. Get returns only
 * items shown fewer than three times. Reads and writes are retried up to three times with short
 * random pauses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.UI.Popup
{
	public static class StartupGuardChangesCache
	{
		/// <summary>
		/// Serves both as the retry count for file access and as the show count at which Get drops
		/// an item.
		/// </summary>
		private const int Limit = 3;

		private static readonly Random Rand = new Random();
		private static readonly string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Dalrotia\Optimizer\cache");
		private static readonly string StartupGuardCache = System.IO.Path.Combine(Path, "StartupGuard.cache");

		private static List<BootWatchItem> Load()
		{
			if (File.Exists(StartupGuardCache))
			{
				for (int i = 0; i < Limit; i++)
				{
					try
					{
						var lines = File.ReadAllLines(StartupGuardCache);
						return lines.Select(l => BootWatchItem.FromString(l)).ToList();
					}
					catch (Exception ex)
					{
						Log.Warning(LogModule.General, "Cannot load startup guard cache: " + ex.Message);
						Thread.Sleep(Rand.Next(10, 200));
					}
				}
			}

			// A missing file or three failed reads give an empty list.
			return new List<BootWatchItem>();
		}

		private static void Save(List<BootWatchItem> items)
		{
			for (int i = 0; i < Limit; i++)
			{
				try
				{
					if (!Directory.Exists(Path))
					{
						Directory.CreateDirectory(Path);
					}

					File.WriteAllLines(StartupGuardCache, items.Select(item => item.ToString()).ToArray());
					break;
				}
				catch (Exception ex)
				{
					Log.Warning(LogModule.General, "Cannot save startup guard cache: " + ex.Message);
					Thread.Sleep(Rand.Next(10, 200));
				}
			}
		}

		public static List<BootWatchItem> Get()
		{
			// E.g. an item with Shown 2 is returned; after MarkAsShown it has 3 and is excluded.
			return Load().Where(i => i.Shown < Limit).ToList();
		}

		public static void MarkAsShown(List<BootWatchItem> items)
		{
			var loadedItems = Load();
			BootWatchItem item;

			foreach (var i in items)
			{
				item = loadedItems.FirstOrDefault(e => e == i);
				
				if (item != null)
				{
					item.Shown = item.Shown + 1;
				}
				else
				{
					i.Shown = i.Shown + 1;
					loadedItems.Add(i);
				}
			}

			// Nothing is written when the merged list is empty.
			if (loadedItems.Count > 0)
			{
				Save(loadedItems);
			}
		}

		public static void Add(List<BootWatchItem> items)
		{
			var loadedItems = Load();
			BootWatchItem item;

			foreach (var i in items)
			{
				item = loadedItems.FirstOrDefault(e => e == i);

				if (item == null)
				{
					loadedItems.Add(i);
				}
			}

			if (loadedItems.Count > 0)
			{
				Save(loadedItems);
			}
		}

		public static void Ignore(List<BootWatchItem> items)
		{
			var loadedItems = Load();
			BootWatchItem item;

			foreach (var i in items)
			{
				item = loadedItems.FirstOrDefault(e => e == i);

				if (item != null)
				{
					// Adding 10 puts the item past Limit at once, so Get no longer returns it.
					item.Shown += 10;
				}
				else
				{
					i.Shown += 10;
					loadedItems.Add(i);
				}
			}

			if (loadedItems.Count > 0)
			{
				Save(loadedItems);
			}
		}

		public static void Clear()
		{
			// Writes an empty file, unlike the other methods, which skip saving an empty list.
			Save(new List<BootWatchItem>());
		}
	}
}
