/*
 * Stores and replays Windows service states in two text files kept beside the executing assembly:
 * a per-profile restore file and a one-time full backup. Save writes a header line (the profile
 * name or "FullBackup"), then the permanent flag, then one restore string per service.
 * GetRestoreFile reads a file back as lines, and LoadForRestore parses the lines after the header
 * into a case-insensitive dictionary keyed by service name. Deactivate and RestoreFullBackup apply
 * those states to the live services from the profile manager and report progress from 0 to 100.
 * Deactivate then deletes the profile file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    public class RestoreFile : IActiveProfile
    {
        private const string ProfileRestoreFile = "boostprofilesRestore.srp";
        private const string FullBackupFile = "serviceStates.srp";

        protected IProfileManager profiles;

        /// <summary>
        /// This cache is filled only on the first GetPreviousServiceState call and is never
        /// reloaded, so files saved later are not seen through it.
        /// </summary>
        private Dictionary<string,IProfileServiceBase> restore;

        public event ActivationProgressHandler ActivationProgress;

        /// <summary>
        /// Returns the directory with a trailing backslash, so both file names can be appended to
        /// it directly.
        /// </summary>
        private static string GetThisModulePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
        }

        public RestoreFile(IProfileManager profiles)
        {
            this.profiles = profiles;
        }

        /// <summary>
        /// This is the first line of the profile file. When no file exists, the split yields a
        /// single empty string, so Name is empty.
        /// </summary>
        public string Name
        {
            get { return GetRestoreFile()[0]; }
        }

        /// <summary>
        /// Returns null when the service has no recorded state.
        /// </summary>
        public IServiceBase GetPreviousServiceState (string serviceName)
        {
            if (this.restore == null)
            {
                this.restore = LoadForRestore();
            }

            IProfileServiceBase previousServiceState;
            if (this.restore.TryGetValue (serviceName, out previousServiceState))
            {
                return previousServiceState;
            }

            return null;
        }

		/// <summary>
		/// The file is read again on every access. A missing file yields a one-element array, so
		/// index 1 throws and the result is false. Any text that is not a boolean also gives false.
		/// </summary>
		public bool IsPermanent
		{
            get {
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
		/// Reads the profile file afresh rather than the cache and applies each recorded state to
		/// the live service of the same name. Names with no live service are skipped but still
		/// count toward progress. With 4 entries, progress runs (int)(99.9*1/4)=24, 49, 74, 99, and
		/// 100 is reported only after the file is deleted.
		/// </summary>
		public void Deactivate()
		{
            try {
                Log.Verbose (LogModule.ServiceStartupControl, "Deactivate " + Name);

                if (this.ActivationProgress != null)
                {
                    this.ActivationProgress (this, 0, false, null);
                }
                var restoreForCheckAndRestore = LoadForRestore();
                // The snapshot is taken before any Apply call and is handed to GetDifference once
                // the loop ends.
                var allStartupServicesOriginalOrder = this.profiles.GetWindowsServicesSnapshot();

                var liveServices = this.profiles.GetWindowsServices();
                int z = 0;
                foreach (var serviceName in restoreForCheckAndRestore.Keys)
                {
                    if (liveServices.ContainsKey(serviceName))
                    {
                        // Apply receives the whole restore dictionary, not just this service's
                        // entry.
                        liveServices[serviceName].Apply(restoreForCheckAndRestore, IsPermanent);
                    }
                    z++;
                    if (this.ActivationProgress != null)
                    {
                        this.ActivationProgress (this, (int)(99.9 * z / restoreForCheckAndRestore.Count), false, restoreForCheckAndRestore[serviceName]);
                    }
                }

                // IsPermanent must be read before Delete, because it rereads the file and returns
                // false once the file is gone.
                this.profiles.GetDifference(allStartupServicesOriginalOrder, this.IsPermanent);

                // Only the profile restore file is removed; the full backup stays.
                Delete();
                if (this.ActivationProgress != null)
                {
                    this.ActivationProgress (this, 100, false, null);
                }
            }
            catch (Exception e)
            {
                Log.Error (LogModule.ServiceStartupControl, "Deactivate failed: " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Uses the same loop over the full backup file but always applies states as permanent. It
        /// skips GetDifference and leaves the file in place.
        /// </summary>
        public void RestoreFullBackup()
        {
            try
            {
                Log.Verbose(LogModule.ServiceStartupControl, "RestoreFullBackup");

                if (this.ActivationProgress != null)
                {
                    this.ActivationProgress(this, 0, false, null);
                }
                var restoreFullBackup = LoadForRestore(true);
                var liveServices = this.profiles.GetWindowsServices();
                int sCount = 0;
                foreach (var serviceName in restoreFullBackup.Keys)
                {
                    if (liveServices.ContainsKey(serviceName))
                    {
                        liveServices[serviceName].Apply(restoreFullBackup, true);
                    }
                    sCount++;
                    if (this.ActivationProgress != null)
                    {
                        this.ActivationProgress(this, (int)(99.9 * sCount / restoreFullBackup.Count), false, restoreFullBackup[serviceName]);
                    }
                }

                if (this.ActivationProgress != null)
                {
                    this.ActivationProgress(this, 100, false, null);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceStartupControl, "Deactivate failed: " + e.Message);
                throw e;
            }
        }


        /// <summary>
        /// CR characters are stripped so that both CRLF and LF files split the same way;
        /// "P\r\ntrue\r\n" gives ["P","true",""]. Read errors are logged and rethrown.
        /// </summary>
        private static string[] GetRestoreFile(bool fullBackup = false)
        {
            string fileName = fullBackup ? RestoreFile.FullBackupFile : RestoreFile.ProfileRestoreFile;
            fileName = RestoreFile.GetThisModulePath() + fileName;

            string fileContent = "";

            if (File.Exists(fileName))
            {
                try
                {
                    fileContent = File.ReadAllText(fileName);
                    Log.Info(LogModule.ServiceStartupControl, "GetRestoreFile @" + fileName + ":\r\n" + fileContent);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.ServiceStartupControl, "Exception " + e.Message + " while GetRestoreFile @" + fileName + ":\r\n" + fileContent);
                    throw;
                }
            }
            else
            {
                Log.Info(LogModule.ServiceStartupControl, "GetRestoreFile @" + fileName + " -> no file");
            }

            return fileContent.Replace ("\r", "").Split ('\n');
        }

        /// <summary>
        /// A null profile selects the backup file with the header "FullBackup"; otherwise the
        /// profile file is used with the profile's name as header. The whole file is overwritten.
        /// </summary>
        protected static void Save (IProfile p, IEnumerable<IServiceBase> lst, bool permanent)
        {
            string fileName = GetThisModulePath () + RestoreFile.FullBackupFile;
            string fileContent = "FullBackup";
            if (p != null)
            {
                fileName = GetThisModulePath () + RestoreFile.ProfileRestoreFile;
                fileContent = p.Name;
            }
            fileContent += "\r\n" + permanent.ToString () + "\r\n";
            foreach (var sb in lst)
            {
                fileContent += 
                    sb.ToRestoreString() + "\r\n";
            }

            Log.Info(LogModule.ServiceStartupControl, "SaveChanges @" + fileName + ":\r\n" + fileContent);
            try
            {
                File.WriteAllText(fileName, fileContent);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceStartupControl, "Exception " + e.Message + " while SaveChanges @" + fileName + ":\r\n" + fileContent);
                throw;
            }
        }

        /// <summary>
        /// For each modified service, an already recorded state takes precedence over the new one,
        /// so the oldest captured state survives repeated changes. Recorded services that are
        /// absent from mod are then appended. Example: recorded {A:old, C}, mod {A:new, B} writes
        /// A:old, B, C.
        /// </summary>
        internal static void MergeChanges(IProfile p, IEnumerable<IServiceBase> mod, bool permanent)
        {
            Log.Verbose(LogModule.ServiceStartupControl, "MergeChanges");
            var prepare = new List<IServiceBase> ();

            var restored = LoadForRestore ();
            foreach (var sb in mod)
            {
                IProfileServiceBase unused;
                if (restored.TryGetValue(sb.Name, out unused))
                {
                    Log.Spam(LogModule.ServiceStartupControl, "MergeChanges - existing change: " + unused.ToRestoreString ());
                    prepare.Add(unused);
                }
                else
                {
                    Log.Spam(LogModule.ServiceStartupControl, "MergeChanges - additional change: " + sb.ToRestoreString());
                    prepare.Add(sb);
                }
            }
            foreach (var restore in restored.Values)
            {
                bool found = false;
                foreach (var sb in mod)
                {
                    if (sb.Name == restore.Name)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Log.Spam(LogModule.ServiceStartupControl, "MergeChanges - existing change: " + restore.ToRestoreString());
                    prepare.Add(restore);
                }
            }
            Save(p, prepare, permanent);
        }

        /// <summary>
        /// Overwrites the profile file with mod as given, dropping anything recorded before.
        /// </summary>
        internal static void SaveChanges(IProfile p, IEnumerable<IServiceBase> mod, bool permanent)
        {
            Save(p, mod, permanent);
        }

        /// <summary>
        /// The backup is written only when opening the file raises FileNotFoundException, so the
        /// first captured state is never overwritten. Other exceptions propagate.
        /// </summary>
        public static void FullBackup(IProfileManager profiles)
        {
            FileStream file = null;
            try
            {
                file = File.Open(RestoreFile.GetThisModulePath() + RestoreFile.FullBackupFile, FileMode.Open, FileAccess.Read);
                file.Close();
            }
            catch (FileNotFoundException)
            {
                // no file exists yet, save current state
                RestoreFile.Save(null, profiles.GetWindowsServicesSnapshot().Values, true);
            }
            finally
            {
                if (file != null) file.Dispose();
            }
        }

		private static Dictionary<string,IProfileServiceBase> LoadForRestore(bool fullBackup = false)
		{
            Log.Info(LogModule.ServiceStartupControl, "LoadForRestore");
            var dic = new Dictionary<string, IProfileServiceBase>(StringComparer.InvariantCultureIgnoreCase);
            string[] lines = RestoreFile.GetRestoreFile(fullBackup);

            for (int i = 2; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    Log.Info(LogModule.ServiceStartupControl, "Load " + lines[i]);
                    var sb = ProfileServiceBase.FromRestoreString(lines[i]);
                    try{dic.Add (sb.Name, sb);}catch(Exception e){Log.Error (LogModule.ServiceStartupControl, "LoadForRestore add " + sb.Name + " failed: " + e.Message);}
                }
            }
            return dic;
		}

        /// <summary>
        /// Failures are logged and swallowed, so Deactivate completes even if the file cannot be
        /// removed.
        /// </summary>
        private static void Delete()
        {
            Log.Info(LogModule.ServiceStartupControl, "Delete...");

            try
            {
                File.Delete(RestoreFile.GetThisModulePath() + RestoreFile.ProfileRestoreFile);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceStartupControl, "Exception " + e.Message + " while Delete @" + RestoreFile.GetThisModulePath() + RestoreFile.ProfileRestoreFile);
            }

            Log.Info(LogModule.ServiceStartupControl, "...Delete");
        }
    }
}
