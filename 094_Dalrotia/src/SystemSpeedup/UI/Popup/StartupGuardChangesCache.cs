/*
 * Keeps a small on-disk list of boot watch items, one per line, with a count of how often each has
 * been shown, so that callers can stop showing an item once it reaches a limit. Every public
 * method reads the whole file, changes the list in memory and writes the whole list back, so
 * concurrent calls can overwrite each other's changes. Load and Save each try up to three times
 * with a random pause between attempts and log every failure. If Load still fails, it returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public static class StartupGuardChangesCache
    {
        private static readonly Random Rand = new Random();

        #region constants
        private static readonly string Path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Dalrotia\SystemSpeedup\cache");
        private static readonly string StartupGuardCache = System.IO.Path.Combine(Path, "StartupGuard.cache");
        /// <summary>
        /// Serves as both the number of file access attempts and the show count at which Get stops
        /// returning an item.
        /// </summary>
        private const int Limit = 3;
        #endregion
        #region Load/Save
        private static List<BootWatchItem> Load()
        {
            if (!File.Exists(StartupGuardCache)) return new List<BootWatchItem>();
            for (int i = 0; i < Limit; i++)
            {
                try
                {
                    string[] lines = File.ReadAllLines(StartupGuardCache);
                    return lines.Select(l => BootWatchItem.FromString(l)).ToList();
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.DesktopUI, "Cannot load startup guard cache: " + ex.Message);
                }
                // Waits 10 to 199 ms before the next attempt, including after the final failed
                // attempt.
                System.Threading.Thread.Sleep(Rand.Next(10, 200));
            }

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
                    // Stops retrying once the write has succeeded.
                    break;
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.DesktopUI, "Cannot save startup guard cache: " + ex.Message);
                }
                System.Threading.Thread.Sleep(Rand.Next(10, 200));
            }
        }
        #endregion

        public static List<BootWatchItem> Get()
        {
            // For example, items with Shown values 0, 1 and 2 are returned, while an item with 3
            // or more is left out.
            return Load().Where(i => i.Shown < Limit).ToList();
        }

        public static void MarkAsShown(List<BootWatchItem> items)
        {
            List<BootWatchItem> cache = Load();
            foreach (BootWatchItem i in items)
            {
                BootWatchItem item = cache.FirstOrDefault(e => e == i);
                if (item != null)
                {
                    item.Shown++;
                }
                else
                {
                    // The caller's object is itself changed and then added, so a new item enters
                    // the cache already counted once.
                    i.Shown++;
                    cache.Add(i);
                }
            }

            // With an empty list nothing is written, so the existing file is left unchanged.
            if (cache.Count > 0) Save(cache);
        }

        public static void Add(List<BootWatchItem> items)
        {
            List<BootWatchItem> cache = Load();
            foreach (BootWatchItem i in items)
            {
                BootWatchItem item = cache.FirstOrDefault(e => e == i);
                if (item == null)
                {
                    cache.Add(i);
                }
            }

            if (cache.Count > 0) Save(cache);
        }

        public static void Ignore(List<BootWatchItem> items)
        {
            List<BootWatchItem> cache = Load();
            foreach (BootWatchItem i in items)
            {
                BootWatchItem item = cache.FirstOrDefault(e => e == i);
                if (item != null)
                {
                    // Adding 10 lifts the count well past Limit, from 0 to 10 for example, so Get
                    // never returns the item again.
                    item.Shown += 10;
                }
                else
                {
                    i.Shown += 10;
                    cache.Add(i);
                }
            }

            if (cache.Count > 0) Save(cache);            
        }

        public static void Clear()
        {
            // Writes an empty file rather than deleting it, so later Loads return an empty list.
            Save(new List<BootWatchItem>());
        }
    }
}
