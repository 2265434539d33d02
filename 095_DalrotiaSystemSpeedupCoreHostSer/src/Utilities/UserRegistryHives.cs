/*
 * Mounts other users' registry hives under HKEY_USERS so their per-user data can be read, and
 * unmounts them later. Load enables the restore and backup privileges on the process token when
 * first needed. It then loads NTUSER.DAT from the user's profile folder under a key named by the
 * SID, and remembers that SID. UnloadAll checks the same privileges, unloads every remembered SID
 * and empties the set. The privilege flag and the set of loaded SIDs are static state shared by
 * all callers.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class UserRegistryHives
    {
        #region DLL imports

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool OpenProcessToken(int ProcessHandle, int DesiredAccess, ref int TokenHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentProcess();

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref long luid);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool AdjustTokenPrivileges(int TokenHandle, int DisableAllPrivileges, [MarshalAs(UnmanagedType.Struct)] ref TOKEN_PRIVILEGES NewState, int BufferLength, int PreivousState, int Returnlength);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegLoadKey(uint hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegUnLoadKey(uint hKey, string lpSubKey);

        #endregion DLL imports

        #region Definitions and structures

        /// <summary>
        /// Mirrors a TOKEN_PRIVILEGES with a single LUID_AND_ATTRIBUTES entry; Pack = 4 puts the
        /// 8-byte Luid at offset 4 as the native structure does, so Marshal.SizeOf returns 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        const int TOKEN_ADJUST_PRIVILEGES = 32;
        const int TOKEN_QUERY = 8;
        const int SE_PRIVILEGE_ENABLED = 2;
        const string SE_RESTORE_NAME = @"SeRestorePrivilege";
        const string SE_BACKUP_NAME = @"SeBackupPrivilege";
        const int ERROR_SUCCESS = 0;
        /// <summary>
        /// This is the predefined HKEY_USERS handle, under which each loaded hive appears as a
        /// subkey named by its SID.
        /// </summary>
        const uint HKEY_USERS = 0x80000003;

        #endregion Definitions and structures

        #region Private members

        /// <summary>
        /// This is the parent of the Public profile folder: with PUBLIC set to C:\Users\Public it
        /// is C:\Users, the folder that holds each user's profile.
        /// </summary>
        private static readonly string UsersDirectory = Path.GetDirectoryName(Environment.GetEnvironmentVariable(@"PUBLIC"));

        /// <summary>
        /// Holds the SIDs whose hives this class mounted; Load uses it to skip repeats, and
        /// UnloadAll uses it to know what to unload.
        /// </summary>
        private static readonly HashSet<string> _loadedKeys = new HashSet<string>();

        /// <summary>
        /// This flag is set only after both privileges were enabled, so a failed attempt leaves it
        /// false and the next Load or UnloadAll tries again.
        /// </summary>
        private static bool _gotPrivileges;

        #endregion Private members

        #region Private methods

        /// <summary>
        /// Loading and unloading hives needs SeRestorePrivilege and SeBackupPrivilege enabled on
        /// the process token. Each failing step throws, and the catch turns that into a logged
        /// error and a false return.
        /// </summary>
        private static bool GetPrivileges()
        {
            try
            {
                // Get restore privilege
                long luid = 0;
                if (!LookupPrivilegeValue(null, SE_RESTORE_NAME, ref luid))
                {
                    throw new Exception(@"Failed to get luid of restore privilege");
                }

                // The struct takes a copy of luid here, so reusing the variable for the backup
                // lookup below does not change this entry.
                TOKEN_PRIVILEGES priv = new TOKEN_PRIVILEGES()
                {
                    PrivilegeCount = 1,
                    Attributes = SE_PRIVILEGE_ENABLED,
                    Luid = luid
                };

                // Get backup privilege
                if (!LookupPrivilegeValue(null, SE_BACKUP_NAME, ref luid))
                {
                    throw new Exception(@"Failed to get luid of backup privilege");
                }

                TOKEN_PRIVILEGES priv1 = new TOKEN_PRIVILEGES()
                {
                    PrivilegeCount = 1,
                    Attributes = SE_PRIVILEGE_ENABLED,
                    Luid = luid
                };

                // Open the process token
                int handle = 0;
                // The token is opened with adjust rights so that each privilege can then be
                // enabled by its own AdjustTokenPrivileges call, restore first and then backup.
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref handle))
                {
                    throw new Exception(@"Failed to open process token");
                }

                // Acquire restore privilege

                if (!AdjustTokenPrivileges(handle, 0, ref priv, Marshal.SizeOf(typeof(TOKEN_PRIVILEGES)), 0, 0))
                {
                    throw new Exception(@"Failed to acquire restore privilege");
                }

                // Acquire backup privilege
                if (!AdjustTokenPrivileges(handle, 0, ref priv1, Marshal.SizeOf(typeof(TOKEN_PRIVILEGES)), 0, 0))
                {
                    throw new Exception(@"Failed to acquire backup privilege");
                }

                _gotPrivileges = true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ACDModule, $@"Failed getting privileges, error: {e.Message}");
                return false;
            }
            return true;
        }

        static public bool Load(string userSid)
        {
            Log.Info(LogModule.ACDModule, @"Load registry hive for user sid " + userSid);
            // Privileges are requested only until one attempt succeeds; once the flag is set, this
            // check short-circuits without another system call.
            if (!_gotPrivileges && !GetPrivileges())
            {
                return false;
            }

            // A SID already in the set returns true without touching the registry, so repeated
            // Loads before UnloadAll load the hive only once.
            if (_loadedKeys.Contains(userSid))
            {
                // We try to avoid loading keys multiple times
                return true;
            }

            // The hive path is UsersDirectory, then the user name found for the SID, then
            // NTUSER.DAT.
            string userName = GlobalFunctions.GetUserNameBySid(userSid);
            string filename = Path.Combine(UsersDirectory, userName, @"NTUSER.DAT");
            Log.Info(LogModule.ACDModule, @"Load file " + filename);
            // The file is mounted as HKEY_USERS\<sid>; any nonzero Win32 error code is logged and
            // makes Load return false without recording the SID.
            int result = RegLoadKey(HKEY_USERS, userSid, filename);
            if (result == ERROR_SUCCESS)
            {
                _loadedKeys.Add(userSid);
                return true;
            }
            Log.Error(LogModule.ACDModule,
                $@"Can't load user registry hive, error = {result}");
            return false;
        }

        static public void UnloadAll()
        {
            if (!_gotPrivileges && !GetPrivileges())
            {
                return;
            }

            foreach (string userSid in _loadedKeys)
            {
                Log.Info(LogModule.ACDModule, @"Unload registry hive for user sid " + userSid);
                // A failed unload is only logged, and the loop goes on with the remaining SIDs.
                int result = RegUnLoadKey(HKEY_USERS, userSid);
                if (result != ERROR_SUCCESS)
                {
                    Log.Error(LogModule.ACDModule,
                        $@"Can't unload user registry hive {userSid}, error = {result}");
                }
            }
            // The set is cleared even when some unloads failed, so those hives are no longer
            // tracked and a later Load tries to load them again.
            _loadedKeys.Clear();
        }


        #endregion Private methods
    }
}
