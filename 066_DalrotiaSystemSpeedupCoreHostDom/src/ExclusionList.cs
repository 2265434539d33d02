/*
 * Keeps five in-memory string lists, one per ExclusionType, and maps each of those types to an
 * .ini file under the common application data folder. Get hands back the live list for a type
 * after reloading it from its file, except for CookieRemove, whose entries come from a COM object
 * on a background task. AddItem moves a value to the front of a list in memory only, while Save
 * replaces a list's contents and writes them through SaveToFile. Callers hold the same list
 * objects the class refills, so later loads and saves show up in lists already handed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using SpeedupInterface;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    /// <summary>
    /// Handle loading, saving and getting exclusions lists
    /// </summary>
    public class ExclusionList
    {
        /// <summary>
        /// True while the background COM fetch of the cookie-remove list runs; the task resets it
        /// when it ends, whether the fetch succeeded or failed.
        /// </summary>
        public bool Processing { get; set; }
        /// <summary>
        /// Ends with a backslash so GetExclusionFileName can append bare file names.
        /// </summary>
        readonly string _exclusionsDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\";
        /// <summary>
        /// These list fields are the instances Get and GetExclusionList return; LoadFromFile and
        /// Save clear and refill them in place rather than replacing them.
        /// </summary>
        public List<string> _fileExclusions = new List<string>();
        public List<string> _registryExclusions = new List<string>();
        public List<string> _cookieExclusions = new List<string>();
        public List<string> _cookieList = new List<string>();
        public List<string> _bootList = new List<string>();
        /// <summary>
        /// Set once a COM fetch finishes without an exception; nothing in this class sets it back
        /// to false, so later Get calls reuse _cookieList without fetching again.
        /// </summary>
        bool _cookieListIsLoaded = false;
        public ExclusionList()
        {
            Processing = false;
        }

        /// <summary>
        /// Returns the exclusion file name depending on the type
        /// </summary>
        /// <param name="exclusionType"></param>
        /// <returns></returns>
        string GetExclusionFileName(ExclusionType exclusionType)
        {
            // Types not listed here get "", which Get treats as having no file and which makes
            // SaveToFile return false.
            switch (exclusionType)
            {
                case ExclusionType.File:
                    return _exclusionsDir + "FileExclusion.ini";

                case ExclusionType.RegKey:
                    return _exclusionsDir + "RegistryExclusion.ini";

                case ExclusionType.CookieKeep:
                    return _exclusionsDir + "CookiesExclusion.ini";

                case ExclusionType.CookieRemove:
                    return _exclusionsDir + "CookiesRemove.ini";

                case ExclusionType.Boot:
                    return _exclusionsDir + "BootExclusion.ini";
            }

            return "";
        }
        
        /// <summary>
        /// Unlisted types get a fresh list that no field keeps, so changes made to it are lost.
        /// </summary>
        List<string> GetExclusionList(ExclusionType exclusionType)
        {
            switch (exclusionType)
            {
                case ExclusionType.File:
                    return _fileExclusions;

                case ExclusionType.RegKey:
                    return _registryExclusions;

                case ExclusionType.CookieKeep:
                    return _cookieExclusions;

                case ExclusionType.CookieRemove:
                    return _cookieList;

                case ExclusionType.Boot:
                    return _bootList;
            }

            return new List<string>();
        }

        /// <summary>
        /// Load the exclusion list from the common application folder
        /// </summary>
        /// <param name="exclusionType"></param>
        /// <returns></returns>
        public List<string> Get(ExclusionType exclusionType, int sessionId)
        {
            // Starts as an empty list, so an exception in the lookup below still leaves something
            // to return.
            var list = new List<string>();
            try
            {
                Log.Info(LogModule.ExclusionList, "GetExclusionList type: " + exclusionType + " sessionId: " + sessionId + " Processing: "+Processing);

                list = GetExclusionList(exclusionType);
            }
            catch (Exception ex)
            {
                Log.Fatal(LogModule.ExclusionList, "Error in GetExclusionList " + ex.Message);
            }

            try
            {
                var fileName = GetExclusionFileName(exclusionType);
                
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Every file-backed type other than CookieRemove is reread from disk on each
                    // call, which discards in-memory changes such as those from AddItem that were
                    // never saved.
                    if (exclusionType != ExclusionType.CookieRemove)
                    {
                        LoadFromFile(fileName, list);
                    }
                    else
                    {
                        // While a fetch is running, callers get a new empty list rather than
                        // _cookieList, and no second fetch is started.
                        if (Processing) return new List<string>();
                        if (_cookieListIsLoaded) return _cookieList;

                        // Set before the task starts, so a call arriving while it runs takes the
                        // early return above.
                        Processing = true;

                        // Inside Get this yields the name "Get", which is passed to
                        // TaskFactory.Start as the task name.
                        var taskName = MethodBase.GetCurrentMethod().Name;
                        Action action = () =>
                                            {
                                                // Get Cookie Remove list using COM
                                                try
                                                {
                                                    // Creates the COM class registered under this CLSID
                                                    // and casts it to CookieRemoveList; a failure to
                                                    // create or cast falls into the catch below.
                                                    var cookieRemoveList = (CookieRemoveList) Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("05151082-E59D-4507-B48C-46121C4AEBC6")));
                                                    var result = cookieRemoveList.GetList(sessionId);

                                                    if (!string.IsNullOrEmpty(result))
                                                    {
                                                        // The result is comma-separated, so "a.com,b.com"
                                                        // becomes two entries; parts are not trimmed, so
                                                        // "a.com, b.com" keeps the space before b.com.
                                                        var domainResult = result.Split(',').ToList();

                                                        // Refilled in place, so list references handed out
                                                        // earlier see the new domains; a null or empty
                                                        // result keeps the old entries but still marks the
                                                        // list loaded.
                                                        _cookieList.Clear();
                                                        _cookieList.AddRange(domainResult);
                                                    }

                                                    _cookieListIsLoaded = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Fatal(LogModule.ExclusionList, "Error in CookieRemoveList " + ex.Message);

                                                }
                                                // Runs after success or failure; after a failure
                                                // _cookieListIsLoaded stays false, so the next Get
                                                // starts a new fetch.
                                                Processing = false;
                                            };
                        // Get does not wait for the task, so the _cookieList returned on this call
                        // may not yet hold the fetched domains.
                        TaskFactory.Start(taskName, action, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(LogModule.ExclusionList, "Error in Exclusion List " + ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Adds an item to the top of the exclusions list
        /// </summary>
        /// <param name="aType">The type of the item</param>
        /// <param name="value">The value of the item</param>
        /// <returns></returns>
        public bool AddItem(ExclusionType aType, object value)
        {
            // Remove followed by Insert(0) moves an existing equal entry to the front instead of
            // adding a duplicate. File and Boot types pass through the switch with no change, and
            // the method still returns true.
            var items = GetExclusionList(aType);
            string value1;
            var added = new List<string>();
            switch (aType)
            {
                case ExclusionType.RegKey:
                    {
                        // A value that is not a RegKey throws InvalidCastException here; the
                        // stored entry is the key's string form followed by \*.
                        var regKey = (RegKey)value;
                        value1 = regKey + @"\*";
                        items.Remove(value1);
                        items.Insert(0, value1);
                        added.Add(value1);
                        break;

                    }

                case ExclusionType.CookieKeep:
                case ExclusionType.CookieRemove:
                    {
                        // A non-string value throws InvalidCastException; a null value is inserted
                        // as a null entry.
                        value1 = (string)value;
                        items.Remove(value1);
                        items.Insert(0, value1);
                        added.Add(value1);
                        break;
                    }
            }
            // Changes stay in memory only; they reach disk only if Save is called for this type
            // before Get reloads it from the file.
            return true;
        }

        // Loads the data from the previously saved file 
        bool LoadFromFile(string fileName, List<string> exclusions)
        {
            // Clearing first means a missing file leaves the list empty, and a read error partway
            // through keeps only the lines read so far. Each line, blank ones included, becomes
            // one entry.
            exclusions.Clear();

            if (!File.Exists(fileName)) return false;

            try
            {
                using (var sr = File.OpenText(fileName))
                {
                    while (true)
                    {
                        var s = sr.ReadLine();
                        if (s == null)
                            break;

                        exclusions.Add(s);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        // save all into the file
        public bool SaveToFile(string fileName, List<string> exclusions)
        {
            // An empty list deletes the file instead of writing an empty one; LoadFromFile then
            // finds no file and also yields an empty list.
            if (string.IsNullOrEmpty(fileName)) return false;

            if (exclusions.Count == 0)
            {
                File.Delete(fileName);
                return true;
            }

            // Overwrites any existing file and writes it as UTF-16 with a byte order mark, one
            // entry per line.
            using (var sw = new StreamWriter(fileName, false, Encoding.Unicode))
            {
                foreach (var value in exclusions)
                {
                    sw.WriteLine(value);
                }
            }

            return true;
        }

        public bool Save(ExclusionType exclusionType, IEnumerable<string> list)
        {
            try
            {
                // The live list is replaced before writing, so if SaveToFile throws, memory
                // already holds the new entries while Save returns false.
                var exclusions = GetExclusionList(exclusionType);

                exclusions.Clear();
                exclusions.AddRange(list);

                var fileName = GetExclusionFileName(exclusionType);

                // Its return value is not checked; for a type with no file name nothing is
                // written, yet Save still returns true.
                SaveToFile(fileName, exclusions);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
    }
}
