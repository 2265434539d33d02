/*
 * Keeps lists of exclusion entries as text files under the machine-wide application data folder,
 * one entry per line. For file-backed types, Get reads the file again into a new list on every
 * call. For CookieRemove, Get instead starts a background fetch from ApiCookiesList once and
 * caches the result in _cookieList; callers get an empty list until that fetch has finished. Save
 * rewrites the file, or deletes it when the list is empty. DeleteRange reloads the shared
 * in-memory list for the type, removes entries, then saves. ListChangedEventArgs bundles a type,
 * an action and an untyped data object, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;
using Environment = System.Environment;

namespace Dalrotia.Optimizer.Core.Host.Domain.Business
{
    #region ListChangedEventArgs

    /// <summary>
    /// All three values are set once in the constructor and exposed read-only; Data is an untyped
    /// object, so the receiver must cast it to whatever the sender passed.
    /// </summary>
    public class ListChangedEventArgs : EventArgs
    {
        private readonly ExclusionType exclusionType;
        private readonly ListAction listAction;
        private readonly object data;

        public ListChangedEventArgs(ExclusionType exclusionType, ListAction listAction, object data)
        {
            this.exclusionType = exclusionType;
            this.listAction = listAction;
            this.data = data;
        }

        public ExclusionType ExclusionType
        {
            get { return exclusionType; }
        }

        public ListAction ListAction
        {
            get { return listAction; }
        }

        public object Data
        {
            get { return data; }
        }
    }

    #endregion

    #region ExclusionList

    public class ExclusionList : IExclusionListBackend
    {
        /// <summary>
        /// Set true while a CookieRemove fetch is running and back to false when it ends; while it
        /// is true, Get for CookieRemove returns an empty list without starting another fetch.
        /// Because the setter is public, outside code can change it too.
        /// </summary>
        public bool Processing { get; set; }

        /// <summary>
        /// Built once per instance and ends in a backslash so file names can be appended directly,
        /// giving for example &lt;CommonApplicationData&gt;\Dalrotia\Optimizer\FileExclusion.ini.
        /// </summary>
        private readonly string _exclusionsDir =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\Optimizer\\";

        /// <summary>
        /// The file, registry, cookie and boot lists are filled only by DeleteRange through
        /// GetExclusionList; Get never reads them for those types.
        /// </summary>
        private readonly List<String> _fileExclusions = new List<String>();
        private readonly List<String> _registryExclusions = new List<String>();
        private readonly List<String> _cookieExclusions = new List<String>();
        /// <summary>
        /// Holds the CookieRemove entries; once loaded, Get hands out this same instance by
        /// reference.
        /// </summary>
        private readonly List<String> _cookieList = new List<String>();
        private readonly List<String> _bootList = new List<String>();

        /// <summary>
        /// Set after a fetch finishes without an exception, even when the API returned an empty
        /// string. It is never reset, so later Get calls return the cache without calling the API
        /// again.
        /// </summary>
        private bool _cookieListIsLoaded = false;

        public ExclusionList()
        {
            Processing = false;
        }

        // Determine name of exclusion file from exclusion type
        private string GetExclusionFileName(ExclusionType exclusionType)
        {
            switch (exclusionType)
            {
                case ExclusionType.File:
                    return _exclusionsDir + "FileExclusion.ini";
                case ExclusionType.Registry:
                    return _exclusionsDir + "RegistryExclusion.ini";
                case ExclusionType.Cookies:
                    return _exclusionsDir + "CookiesExclusion.ini";
                case ExclusionType.CookieRemove:
                    return _exclusionsDir + "CookiesRemove.ini";
                case ExclusionType.Boot:
                    return _exclusionsDir + "BootExclusion.ini";
                // The empty name marks an unknown type; Get then returns an empty list and
                // SaveToFile returns false.
                default:
                    return "";
            }
        }

        // Determine exclusion list from exclusion type
        private List<String> GetExclusionList(ExclusionType exclusionType)
        {
            switch (exclusionType)
            {
                case ExclusionType.File:
                    return _fileExclusions;
                case ExclusionType.Registry:
                    return _registryExclusions;
                case ExclusionType.Cookies:
                    return _cookieExclusions;
                case ExclusionType.CookieRemove:
                    return _cookieList;
                case ExclusionType.Boot:
                    return _bootList;
                // A fresh list tied to no field, so any edits DeleteRange makes to it are lost
                // after saving.
                default:
                    return new List<string>();
            }
        }

        // Load exclusions list
        public List<string> Get(ExclusionType exclusionType, int sessionId)
        {
            try
            {
                var fileName = GetExclusionFileName(exclusionType);

                if (!String.IsNullOrEmpty(fileName))
                {
                    if (exclusionType == ExclusionType.CookieRemove)
                    {
                        if (Processing)
                            return new List<string>();

                        // Returns the live list, so the caller sees later edits from DeleteRange
                        // or a new fetch.
                        if (_cookieListIsLoaded)
                            return _cookieList;

                        // Set before the task is queued, so a second call made while the task is
                        // starting cannot launch a duplicate fetch.
                        Processing = true;

                        var taskName = MethodBase.GetCurrentMethod().Name;

                        TaskFactory.Start(taskName, () =>
                        {
                            try
                            {
                                var cookieList = ApiCookiesList.CookiesListV1Get(4,
                                    sessionId);

                                if (!String.IsNullOrEmpty(cookieList))
                                {
                                    // A reply "a,b,c" becomes ["a","b","c"]; entries are not
                                    // trimmed and empty pieces from ",," are kept.
                                    var cookieListArr = cookieList.Split(',').ToList();

                                    // Clear plus AddRange replaces the contents in place, so list
                                    // references already handed out see the new entries.
                                    _cookieList.Clear();
                                    _cookieList.AddRange(cookieListArr);
                                }

                                _cookieListIsLoaded = true;

                            }
                            catch (Exception ex)
                            {
                                // After a failure the loaded flag stays false, so the next Get
                                // call tries the fetch again.
                                Log.Fatal((LogModule.APPDATA),
                                    "Error in CookieRemoveList " + ex.Message);
                            }

                            // Reset outside the try so the flag is cleared whether the fetch
                            // succeeded or failed.
                            Processing = false;
                        });

                        // The first call always yields an empty list; callers must ask again after
                        // the task finishes to get the entries.
                        return new List<string>();
                    }
                    else
                    {
                        var exclusions = new List<string>();
                        LoadFromFile(fileName, exclusions);

                        return exclusions;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal((LogModule.APPDATA), "Error in Exclusion List " + ex.Message);
            }

            return new List<string>();
        }

        //Load exclusion list from file

        private bool LoadFromFile(string fileName, List<string> exclusions)
        {
            // Cleared before the existence check, so a missing file leaves the caller's list
            // empty. A read error midway can leave it partially filled.
            exclusions.Clear();
            if (!File.Exists(fileName))
                return false;

            try
            {
                using (var data = File.OpenText(fileName))
                {
                    // Reads until ReadLine returns null at end of file; blank lines are kept as
                    // empty entries.
                    while (true)
                    {
                        var exlusionItem = data.ReadLine();
                        if (exlusionItem == null) break;

                        exclusions.Add(exlusionItem);
                    }
                    data.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        // Save exclusion list to file
        public bool SaveToFile(string fileName, List<string> exclusions)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            // An empty list deletes the file rather than writing an empty one; Get later sees no
            // file and returns an empty list either way.
            if (exclusions.Count ==0)
            {
                FileUtils.DeleteFile(fileName);
                return true;
            }

            // Overwrites the file; Encoding.Unicode writes UTF-16 with a byte order mark, which
            // the reader from File.OpenText detects when loading.
            using (var writer = new StreamWriter(fileName, false, Encoding.Unicode))
            {
                foreach (var exlusionItem in exclusions)
                {
                    writer.WriteLine(exlusionItem);
                }
                writer.Close();
            }

            return true;
        }

        // Save exclusion list
        public bool Save(ExclusionType exclusionType, IEnumerable<String> list)
        {
            try
            {
                var exclusions = new List<string>();
                // The input is copied first, so callers may pass the same list that SaveToFile
                // will enumerate.
                exclusions.AddRange(list);

                var fileName = GetExclusionFileName(exclusionType);
                // The bool result is discarded, so Save returns true even for an unknown type;
                // only exceptions make it return false.
                SaveToFile(fileName, exclusions);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.WARE, "Can't save exclusions, error = " + e.Message);
                return false;
            }
            return true;
        }

        // Remove a range of items from exclusion list
        public bool DeleteRange(ExclusionType exclusionType, IEnumerable<String> list)
        {
            try
            {
                // Works on the in-memory list; for file types that list is first filled from the
                // file, since Get does not fill it.
                var exclusions = GetExclusionList(exclusionType);
                if (exclusionType != ExclusionType.CookieRemove)
                    LoadFromFile(GetExclusionFileName(exclusionType), exclusions);
                foreach (var itemToDelete in list)
                {
                    // Removes only the first match per requested item. With a file holding a,b,a
                    // and a request of [a], the result is b,a.
                    var itemIndex = exclusions.IndexOf(itemToDelete);
                    if (itemIndex >= 0)
                    {
                        exclusions.RemoveAt(itemIndex);
                    }
                }

                // For CookieRemove this writes _cookieList to CookiesRemove.ini, a file that the
                // CookieRemove branch of Get does not read.
                return Save(exclusionType, exclusions);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.WARE, "Can't delete exclusions, error = " + e.Message);
                return false;
            }
        }
    }
    #endregion
}
