/*
 * Keeps service states on disk in two files beside the executing assembly: a restore file for the
 * active profile and a full backup of all services. Each file holds the profile name on its first
 * line, the permanent flag on its second, and one restore string per service after that. Save,
 * MergeChanges, SaveChanges and FullBackup write these files. Deactivate and RestoreFullBackup
 * read them back, apply each stored state to the matching live service from the IProfileManager,
 * and report progress through ActivationProgress.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Cin = Dalrotia.SystemSpeedup.Core.Common.Library;

    public class RestoreFile : IActiveProfile
    {
        private const string ProfileRestoreFile = "boostprofilesRestore.srp";
        private const string FullBackupFile = "serviceStates.srp";

        protected IProfileManager profiles;
        /// <summary>
        /// Loaded once by GetPreviousServiceState and kept; Deactivate reads the file afresh
        /// instead of using this field.
        /// </summary>
        private Dictionary<string, IProfileServiceBase> restore;

        public event ActivationProgressHandler ActivationProgress;

        /// <summary>
        /// Ends in a backslash so that a file name can be appended directly.
        /// </summary>
        static string GetThisModulePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
        }

        public RestoreFile(IProfileManager profiles)
        {
            this.profiles = profiles;
        }

        /// <summary>
        /// Read from the first line of the restore file on each access. With no file the split
        /// yields one element, so indexing it does not throw.
        /// </summary>
        public string Name
        {
            get
            {
                return GetRestoreFile()[0];
            }
        }

        public IServiceBase GetPreviousServiceState(string serviceName)
        {
            if (restore == null)
                restore = LoadForRestore();

            IProfileServiceBase service;
            if (restore.TryGetValue(serviceName, out service))
                return service;
            return null;
        }

        /// <summary>
        /// Also re-reads the file. A missing second line or text that Boolean.Parse rejects throws,
        /// and the catch turns that into false.
        /// </summary>
        public bool IsPermanent
        {
            get
            {
                try
                {
                    return Boolean.Parse(GetRestoreFile()[1]);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Order matters here. The snapshot is taken before any state is applied, so GetDifference
        /// compares it with the result. The restore file is deleted only after every entry has been
        /// applied, so a failure leaves the file in place and the exception is logged and rethrown.
        /// </summary>
        public void Deactivate()
        {
            try
            {
                Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "Deactivate " + Name);

                if (ActivationProgress != null)
                    ActivationProgress(this, 0, false, null);
                Dictionary<string, IProfileServiceBase> restore = LoadForRestore();
                var preServices = profiles.GetWindowsServicesSnapshot();
                var current = profiles.GetWindowsServices();

                int c = 0;
                // Services named in the file but no longer installed are skipped, though still
                // counted for progress. Progress is 99.9 * c / Count, truncated: with 4 entries it
                // reports 24, 49, 74 and 99, then 100 at the end. An empty file skips the loop, so
                // the division is never reached.
                foreach (var sname in restore.Keys)
                {
                    if (current.ContainsKey(sname))
                        current[sname].Apply(restore, IsPermanent);

                    c++;
                    if (ActivationProgress != null)
                        ActivationProgress(this, (int)((99.9) * c / restore.Count), false, restore[sname]);

                }

                var diff = profiles.GetDifference(preServices, IsPermanent);

                Delete();



                if (ActivationProgress != null)
                    ActivationProgress(this, 100, false, null);


            }
            catch (Exception ex)
            {
                Cin.Log.Error(Cin.LogModule.BoostProfiles, "Deactivate failed: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the full backup with permanent always true and leaves the backup file in place.
        /// ScheduledStartup is cleared before anything is applied.
        /// </summary>
        public void RestoreFullBackup()
        {
            try
            {
                ScheduledStartup.Clear();

                Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "RestoreFullBackup");
                if (ActivationProgress != null)
                    ActivationProgress(this, 0, false, null);
                Dictionary<string, IProfileServiceBase> restore = LoadForRestore(true);
                var current = profiles.GetWindowsServices();

                int c = 0;
                foreach (var sname in restore.Keys)
                {
                    if (current.ContainsKey(sname))
                        current[sname].Apply(restore, true);

                    c++;
                    if (ActivationProgress != null)
                        ActivationProgress(this, (int)((99.9) * c / restore.Count), false, restore[sname]);
                }
                if (ActivationProgress != null)
                    ActivationProgress(this, 100, false, null);
            }
            catch (Exception ex)
            {
                Cin.Log.Error(Cin.LogModule.BoostProfiles, "Deactivate failed: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Carriage returns are removed before splitting on newlines, so a file written by Save
        /// yields one element per line plus a trailing empty one. A missing file gives a single
        /// empty element, and a read failure is logged and rethrown.
        /// </summary>
        private static string[] GetRestoreFile(bool fullBackup = false)
        {
            string filename = fullBackup ? FullBackupFile : ProfileRestoreFile;
            filename = GetThisModulePath() + filename;
            string content = "";
            if (File.Exists(filename))
                try
                {
                    content = File.ReadAllText(filename);
                    Cin.Log.Info(Cin.LogModule.BoostProfiles, "GetRestoreFile @" + filename + ":\r\n" + content);
                }
                catch (Exception ex)
                {
                    Cin.Log.Error(Cin.LogModule.BoostProfiles, "Exception " + ex.Message + " while GetRestoreFile @" + filename + ":\r\n" + content);
                    throw;
                }
            else
                Cin.Log.Info(Cin.LogModule.BoostProfiles, "GetRestoreFile @" + filename + " -> no file");
            return content.Replace("\r", "").Split('\n');
        }


        /// <summary>
        /// A null profile selects the full backup file and the name FullBackup; otherwise the
        /// profile restore file and the profile's name are used. The file is overwritten in full,
        /// and write errors are logged and rethrown.
        /// </summary>
        protected static void Save(IProfile p, IEnumerable<IServiceBase> lst, bool permanent)
        {
            var filename = GetThisModulePath() + FullBackupFile;
            var profileName = "FullBackup";
            if (p != null)
            {
                filename = GetThisModulePath() + ProfileRestoreFile;
                profileName = p.Name;
            }

            string content = profileName + "\r\n" + permanent.ToString() + "\r\n";

            foreach (IServiceBase w in lst)
            {
                content = content + w.ToRestoreString() + "\r\n";
            }

            Cin.Log.Info(Cin.LogModule.BoostProfiles, "SaveChanges @" + filename + ":\r\n" + content);
            try
            {
                File.WriteAllText(filename, content);
            }
            catch (Exception ex)
            {
                Cin.Log.Error(Cin.LogModule.BoostProfiles, "Exception " + ex.Message + " while SaveChanges @" + filename + ":\r\n" + content);
                throw;
            }
        }

        /// <summary>
        /// Keeps each service's state from before its first change. Example: the file holds A as
        /// Running and also C, while mod holds A now Stopped and B. The result is A as Running from
        /// the file, B from mod, and C unchanged.
        /// </summary>
        internal static void MergeChanges(IProfile p, IEnumerable<IServiceBase> mod, bool permanent)
        {
            Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "MergeChanges");
            List<IServiceBase> changes = new List<IServiceBase>();

            Dictionary<string, IProfileServiceBase> act = LoadForRestore();
            IProfileServiceBase alreadyChanged;
            foreach (IServiceBase modWinService in mod)
            {
                if (act.TryGetValue(modWinService.Name, out alreadyChanged))
                {
                    Cin.Log.Spam(Cin.LogModule.BoostProfiles, "MergeChanges - existing change: " + alreadyChanged.ToRestoreString());
                    changes.Add(alreadyChanged); // use the original state
                }
                else
                {
                    Cin.Log.Spam(Cin.LogModule.BoostProfiles, "MergeChanges - additional change: " + modWinService.ToRestoreString());
                    changes.Add(modWinService);
                }

            }

            // Entries already on file that mod does not mention are carried over, so a later
            // change does not drop earlier restore data.
            foreach (IServiceBase actChange in act.Values)
            {
                bool alreadyAdded = false;
                foreach (IServiceBase modWinService in mod)
                {
                    if (modWinService.Name == actChange.Name)
                    {
                        alreadyAdded = true;
                        break;
                    }

                }
                if (!alreadyAdded)
                {
                    Cin.Log.Spam(Cin.LogModule.BoostProfiles, "MergeChanges - existing change: " + actChange.ToRestoreString());
                    changes.Add(actChange); // use the original state
                }
            }

            Save(p, changes, permanent);
        }

        /// <summary>
        /// Replaces the restore file with mod without reading its current contents.
        /// </summary>
        internal static void SaveChanges(IProfile p, IEnumerable<IServiceBase> mod, bool permanent)
        {
            Save(p, mod, permanent);
        }

        /// <summary>
        /// Writes a snapshot only when the backup file is not found, so the first backup taken is
        /// the one kept. Other open errors, such as a missing directory or denied access, propagate
        /// to the caller.
        /// </summary>
        public static void FullBackup(IProfileManager profiles)
        {
            FileStream f = null;
            try
            {
                f = File.Open(GetThisModulePath() + FullBackupFile, FileMode.Open, FileAccess.Read);
                f.Close();
            }
            catch (FileNotFoundException)
            {
                Save(null, profiles.GetWindowsServicesSnapshot().Values, true);
            }
            finally
            {
                if (f != null)
                    f.Dispose();
            }
        }

        /// <summary>
        /// Skips the two header lines and any blank lines. A duplicate name, compared
        /// case-insensitively, is logged and the first entry is kept. Errors from FromRestoreString
        /// itself are not caught here.
        /// </summary>
        private static Dictionary<string, IProfileServiceBase> LoadForRestore(bool fullBackup = false)
        {
            Cin.Log.Info(Cin.LogModule.BoostProfiles, "LoadForRestore");
            var ret = new Dictionary<string, IProfileServiceBase>(StringComparer.InvariantCultureIgnoreCase);

            var restore = GetRestoreFile(fullBackup);
            for (int c = 2; c < restore.Length; c++)
            {
                if (restore[c].Length > 0)
                {
                    Cin.Log.Info(Cin.LogModule.BoostProfiles, "Load " + restore[c]);
                    var service = ProfileServiceBase.FromRestoreString(restore[c]);
                    try
                    {
                        ret.Add(service.Name, service);
                    }
                    catch (Exception ex)
                    {
                        Cin.Log.Error(Cin.LogModule.BoostProfiles, "LoadForRestore add " + service.Name + " failed: " + ex.Message);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes only the profile restore file, never the full backup, and logs failures instead
        /// of throwing them.
        /// </summary>
        private static void Delete()
        {
            Cin.Log.Info(Cin.LogModule.BoostProfiles, "Delete...");
            try
            {
                File.Delete(GetThisModulePath() + ProfileRestoreFile);
            }
            catch (Exception ex)
            {
                Cin.Log.Error(Cin.LogModule.BoostProfiles, "Exception " + ex.Message + " while Delete @" + GetThisModulePath() + ProfileRestoreFile);
            }
            Cin.Log.Info(Cin.LogModule.BoostProfiles, "...Delete");
        }


    }
}
