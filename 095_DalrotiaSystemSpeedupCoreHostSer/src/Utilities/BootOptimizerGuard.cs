/*
 * Undoes duplicated startup entries and restores service start settings. GuardEntries is the
 * public entry point, and it runs these steps in order: the machine Run keys (64-bit and
 * Wow6432Node), the Run key of each loaded user hive, each profile's Startup folder and the common
 * Startup folder, and then the service entries. For Run keys, a value is removed when a value with
 * the same name sits in that key's "Speedup DelayLoad" subkey. For Startup folders, a file is
 * removed when a file with the same name sits in the product's Delay Load or Disabled Load folder.
 * Service Start values are set from the records under Services\SpeedupOptimized. Most failures are
 * logged at verbose level and do not stop the later steps.
 */
using System;
using System.IO;

using Dalrotia.SystemSpeedup.Core.Common.Library;

using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class BootOptimizerGuard
    {
        /// <summary>
        /// For each value name under &lt;startup_location&gt;\Speedup DelayLoad, the value of the
        /// same name is deleted from &lt;startup_location&gt;. For example, with "Foo" in the delay
        /// subkey and "Foo" and "Bar" in Run, only "Foo" is removed. Nothing is done if the delay
        /// subkey is missing. The false argument makes a missing value no error, and any other
        /// failure to delete one value is logged before the loop goes on to the next.
        /// </summary>
        private static void DeleteDuplicateValues(RegistryKey base_key, string startup_location)
        {
            try
            {
                var subkey_root = startup_location;
                var subkey_delay = Path.Combine(startup_location, "Speedup DelayLoad");

                var delay_key = base_key.OpenSubKey(subkey_delay);
                if (delay_key != null)
                {
                    // The root key is opened writable only here, once the delay subkey is known to
                    // exist.
                    var root_key = base_key.OpenSubKey(subkey_root, true);
                    if (root_key != null)
                    {
                        var values = delay_key.GetValueNames();
                        foreach (var value in values)
                        {
                            try
                            {
                                root_key.DeleteValue(value, false);
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(LogModule.FileMod, "DeleteDuplicateValues DeleteValue failed: " + ex.Message);
                            }
                        }
                        root_key.Close();
                    }
                    delay_key.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.FileMod, "DeleteDuplicateValues failed " + base_key + ", " + startup_location + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Each subkey of HKEY_USERS is treated as a user hive, and its Run key goes through
        /// DeleteDuplicateValues. If one hive fails, the error is logged and the loop goes on to
        /// the next.
        /// </summary>
        static void GuardUserRunEntries()
        {
            try
            {
                var base_key = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
                var sids = base_key.GetSubKeyNames();

                foreach (var sid in sids)
                {
                    Log.Verbose(LogModule.FileMod, "Check per user run entries: " + sid);

                    try
                    {
                        var user_key = Registry.Users.OpenSubKey(sid);

                        DeleteDuplicateValues(user_key, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");

                        user_key.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(LogModule.FileMod, "Check per user run entry failed " + sid + ": " + ex.Message);
                    }
                }

                base_key.Close();
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.FileMod, "clean users failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Each file name found in delayed_location is deleted from location, and the delayed copy
        /// is kept. A missing delayed folder means nothing to do. File.Delete does not throw for an
        /// absent file, and any other error on one file is ignored without logging.
        /// </summary>
        private static void DeleteDuplicateFiles(string location, string delayed_location)
        {
            try
            {
                var dir = new DirectoryInfo(delayed_location);
                if (!dir.Exists) { return; }

                var files = dir.GetFiles();
                foreach (var file in files)
                {
                    try
                    {
                        System.IO.File.Delete(Path.Combine(location, file.Name));
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.FileMod, "DeleteDuplicateValues failed " + location + ", " + delayed_location + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Handles Startup folders, first for each profile listed under ProfileList and then for
        /// the all-users folder under CommonApplicationData. Each folder is compared with a Delay
        /// Load folder and a Disabled Load folder.
        /// </summary>
        static void GuardRunEntries()
        {
            var base_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var profile_key = base_key.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");

            // Any exception in the per-profile part, including a missing ProfileList key, is
            // caught here without logging. The all-users step below still runs.
            try
            {
                var sids = profile_key.GetSubKeyNames();

                foreach (var sid in sids)
                {
                    try
                    {
                        var user_key = profile_key.OpenSubKey(sid);
                        // A profile with no ProfileImagePath gets the default "" and is skipped.
                        var value = user_key.GetValue("ProfileImagePath", "");
                        if (!"".Equals(value))
                        {
                            Log.Verbose(LogModule.FileMod, "Check per user autorun entries: " + user_key + "@" + value);

                            // For a profile path P, the files removed are in
                            // P\AppData\Roaming\...\Startup, and the names are taken from the
                            // folders under P\AppData\Local\Dalrotia\SystemSpeedup.
                            var root_folder = (value as string) + @"\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup";

                            var delayed_folder = (value as string) + @"\AppData\Local\Dalrotia\SystemSpeedup\Delay Load for Current";
                            DeleteDuplicateFiles(root_folder, delayed_folder);

                            var disabled_folder = (value as string) + @"\AppData\Local\Dalrotia\SystemSpeedup\Disabled Load for Current";
                            DeleteDuplicateFiles(root_folder, disabled_folder);
                        }
                        user_key.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(LogModule.FileMod, "Check per user autorun entry failed " + sid + ": " + ex.Message);
                    }
                }

                profile_key.Close();
            }
            catch (Exception) { }

            try
            {
                // The all-users pass uses the same root folder for both comparisons, first against
                // "Delay Load for ALL" and then against "Disabled Load for ALL".
                var root_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                root_folder += @"\Microsoft\Windows\Start Menu\Programs\Startup";

                var delayed_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                delayed_folder += @"\Dalrotia\SystemSpeedup\Delay Load for ALL";

                Log.Verbose(LogModule.FileMod, "Check per all users autorun entries: " + root_folder);

                DeleteDuplicateFiles(root_folder, delayed_folder);

                var disabled_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                disabled_folder += @"\Dalrotia\SystemSpeedup\Disabled Load for ALL";

                DeleteDuplicateFiles(root_folder, disabled_folder);
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.FileMod, @"clean SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList failed: " + ex.Message);
            }

            base_key.Close();
        }

        /// <summary>
        /// Finds each service whose Start value is stored as a string type and rewrites it as the
        /// integer 2. The int overload of SetValue writes a DWORD. This method has no try block of
        /// its own, so its exceptions reach GuardServiceEntries' catch and skip the
        /// SpeedupOptimized step.
        /// </summary>
        private static void repairCorruptedEntries()
        {
            var base_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var delay_key = base_key.OpenSubKey(@"SYSTEM\CurrentControlSet\Services");
            if (delay_key != null)
            {
                var names = delay_key.GetSubKeyNames();
                foreach (var name in names)
                {
                    var service = delay_key.OpenSubKey(name);
                    if (service != null
                        && service.GetValue("Start") != null
                        && service.GetValueKind("Start") == RegistryValueKind.String)
                    {
                        Log.Warning(LogModule.FileMod, "Corrupted service entriy found: " + name);
                        var writable_service = delay_key.OpenSubKey(name, true);
                        if (writable_service != null)
                        {
                            writable_service.SetValue("Start", 2);
                            writable_service.Close();
                        }
                    }
                    service.Close();
                }

                delay_key.Close();
            }
            base_key.Close();
        }

        /// <summary>
        /// Each value under Services\SpeedupOptimized named "&lt;service&gt;.Optimized" holds a
        /// recorded Start setting for that service. A recorded 200 forces Start to 2 and
        /// DelayedAutoStart to 1. Any other recorded value is written back to Start, and
        /// DelayedAutoStart is set to 0, but only when the current Start differs. For example, with
        /// "Foo.Optimized" = 3 and Foo's Start at 4, Start becomes 3. If Start is already 3,
        /// nothing is written.
        /// </summary>
        private static void GuardServiceEntries()
        {
            var base_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            try
            {
                // This runs first so that Start values stored as strings become DWORDs before the
                // (int) casts below read them.
                repairCorruptedEntries();

                var delay_key = base_key.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SpeedupOptimized");

                if (delay_key != null)
                {
                    var values = delay_key.GetValueNames();
                    foreach (var value in values)
                    {
                        if (value.EndsWith(".Optimized"))
                        {
                            Log.Verbose(LogModule.FileMod, "Check service entries: " + value);

                            try
                            {
                                // Removing the suffix gives the service key name, so
                                // "Foo.Optimized" becomes "Foo".
                                var service_name = value.Substring(0, value.Length - ".Optimized".Length);

                                var service_key = base_key.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service_name, true);
                                if (service_key != null)
                                {
                                    // If Start or the recorded value is missing or not a DWORD,
                                    // the casts throw. The catch below logs it and skips only that
                                    // service.
                                    var start = (int)service_key.GetValue("Start");

                                    var orig_start = (int)delay_key.GetValue(value);
                                    if (orig_start == 200)
                                    {
                                        if (start != 2) { service_key.SetValue("Start", 2); }

                                        // A missing DelayedAutoStart is read as 0, so it gets
                                        // set to 1 like any other value.
                                        var delayed_start = (int)service_key.GetValue("DelayedAutoStart", 0);
                                        if (delayed_start != 1) { service_key.SetValue("DelayedAutoStart", 1); }

                                        Log.Verbose(LogModule.FileMod, "Check service entries: " + value);
                                    }
                                    else if (start != orig_start)
                                    {
                                        service_key.SetValue("Start", orig_start);
                                        service_key.SetValue("DelayedAutoStart", 0);

                                        Log.Verbose(LogModule.FileMod, "Check service entries: " + value);
                                    }
                                    service_key.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(LogModule.FileMod, "Check service entry failed " + value + ": " + ex.Message);
                            }
                        }
                    }

                    delay_key.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.FileMod, @"clean SYSTEM\CurrentControlSet\Services\SpeedupOptimized failed: " + ex.Message);
            }
            base_key.Close();
        }

        /// <summary>
        /// The order shown sets the sequence: machine Run keys, per-user Run keys, Startup folders,
        /// and then services. Each step handles its own errors, except that opening the base keys
        /// in GuardRunEntries and in this method is not guarded.
        /// </summary>
        public static void GuardEntries()
        {
            var base_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            DeleteDuplicateValues(base_key, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            DeleteDuplicateValues(base_key, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
            base_key.Close();

            GuardUserRunEntries();

            GuardRunEntries();

            GuardServiceEntries();
        }
    }
}
