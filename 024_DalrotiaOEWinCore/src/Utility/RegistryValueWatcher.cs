/*
 * Watches one registry key through the Win32 change-notification API and raises KeyDataChanged on
 * the thread pool whenever the notification fires. Start opens or creates the key with notify
 * access and arms an asynchronous notification that signals an auto-reset event. It then registers
 * a repeating thread-pool wait on that event. Each signal runs Callback, which raises the event,
 * clears the armed flag and re-arms the notification while the watcher is started. Stop and
 * Dispose release the wait registration, key handle and event, and Start calls Stop first, so a
 * second Start re-creates all three.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Exported for MEF as IRegistryValueWatcher; NonShared gives each importer its own instance.
    /// </summary>
    [Export(typeof(IRegistryValueWatcher))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RegistryValueWatcher : IRegistryValueWatcher, IDisposable
    {
        private readonly RegistryHive registryHive;
        private readonly string regKey;
        /// <summary>
        /// Picks the WOW64 view of the registry to open; any value other than Registry64 or
        /// Registry32 adds no view flag.
        /// </summary>
        private readonly Interface.RegistryView registryView;
        /// <summary>
        /// Passed to RegNotifyChangeKeyValue; when true, changes in subkeys also signal.
        /// </summary>
        private readonly bool watchSubTree;

        /// <summary>
        /// Auto-reset event signaled by the OS on a change; being auto-reset, each signal releases
        /// the thread-pool wait once.
        /// </summary>
        private EventWaitHandle waitEvent;
        private RegisteredWaitHandle registeredWaitHandle;
        /// <summary>
        /// waitingForChanges is true while a notification is armed and stops a second arm; started
        /// gates Stop and the re-arm in Callback.
        /// </summary>
        private bool waitingForChanges, started;
        private SafeRegistryHandle registryKeyHandle;

        /// <summary>
        /// Only stores the settings; nothing is opened until Start.
        /// </summary>
        public RegistryValueWatcher(RegistryHive registryHive, string regKey, Interface.RegistryView registryView, bool watchSubTree)
        {
            this.registryHive = registryHive;
            this.regKey = regKey;
            this.registryView = registryView;
            this.watchSubTree = watchSubTree;
        }

        /// <summary>
        /// Raised from a thread-pool thread, not from the thread that called Start.
        /// </summary>
        public event EventHandler KeyDataChanged;

        public void Start()
        {
            // Releases any earlier registration, handle and event before new ones are made.
            Stop();
            waitEvent = new AutoResetEvent(false);
            registryKeyHandle = OpenRegKey();
            // Arming happens before the wait is registered; an auto-reset event stays signaled
            // until waited on, so a change in between is still seen.
            RegNotifyChangeKeyValue(waitEvent, registryKeyHandle);
            // With executeOnlyOnce false the wait stays registered and Callback runs on every
            // signal; with an infinite timeout, timedOut is false.
            registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitEvent,
                new WaitOrTimerCallback(Callback), null, Timeout.Infinite, executeOnlyOnce: false);
            // Set last, so if opening or arming throws, started stays false.
            started = true;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public void Stop()
        {
            // Returns at once when not started, so Stop before Start or twice in a row does
            // nothing.
            if(!started) return;
            // Cleared so the next Start arms a fresh notification on the new handle.
            waitingForChanges = false;
            if(registeredWaitHandle != null)
            {
                // Unregistered before the key handle and event are disposed.
                registeredWaitHandle.Unregister(waitEvent);
                registeredWaitHandle = null;
            }
            if(registryKeyHandle != null)
            {
                registryKeyHandle.Dispose();
                registryKeyHandle = null;
            }
            if(waitEvent != null)
            {
                waitEvent.Dispose();
                waitEvent = null;
            }
            started = false;
        }

        /// <summary>
        /// Opens the key under the chosen hive with only Notify access plus an optional view bit;
        /// for Registry64 the mask is Notify 0x10 | WOW64_64Key 0x100 = 0x110.
        /// </summary>
        private SafeRegistryHandle OpenRegKey()
        {
            // Hive values not listed in GetRootRegKey map to a zero root handle.
            var rootKey = GetRootRegKey(registryHive);
            SafeRegistryHandle key;
            NativeMethods.RegResult res;
            NativeMethods.RegSAM mode= NativeMethods.RegSAM.Notify;
            if (this.registryView == Interface.RegistryView.Registry64)
            {
                mode |= NativeMethods.RegSAM.WOW64_64Key;
            }
            else if(this.registryView == Interface.RegistryView.Registry32)
            {
                mode |= NativeMethods.RegSAM.WOW64_32Key;
            }
            // RegCreateKeyEx creates the key if it is missing; reserved is 0, the class is empty
            // and null security attributes mean defaults.
            var result = NativeMethods.RegCreateKeyEx(rootKey,
                regKey, 0, string.Empty, NativeMethods.RegOption.NonVolatile, mode, IntPtr.Zero,
                out key, out res);
            // Throws Win32Exception unless the result is success or key-deleted.
            CheckResultAndThrowWin32Exception(result, string.Format("Key ({0}) could not be opened", registryHive + "\\" + regKey));
            return key;
        }

        /// <summary>
        /// Arms one asynchronous notification that signals waitEvent once; it must be re-armed
        /// after each signal, which Callback does through RestartWatch.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        private void RegNotifyChangeKeyValue(EventWaitHandle waitEvent, SafeRegistryHandle registryKeyHandle)
        {
            if(waitingForChanges) return; //We are already waiting for changes

            // NAME (1) reports subkeys added or deleted and LAST_SET (4) reports value changes,
            // giving filter 5; asynchronous true makes the call return at once.
            var result = NativeMethods.RegNotifyChangeKeyValue(registryKeyHandle, watchSubTree,
                NativeMethods.RegNotifyChange.NAME | NativeMethods.RegNotifyChange.LAST_SET, waitEvent.SafeWaitHandle.DangerousGetHandle(), asynchronous: true);
            // Any result other than success or key-deleted throws here, so the switch below sees
            // only those two.
            CheckResultAndThrowWin32Exception(result, "RegNotifyChangeKeyValue failed");
            switch (result)
            {
                case NativeMethods.ErrorSuccess:
                    {
                        //all is fine wait for next change
                        waitingForChanges = true;
                        return;
                    }
                // The key was deleted: the handle is closed and the field gets a newly opened key,
                // which RegCreateKeyEx re-creates, before arming is retried.
                case NativeMethods.ErrorKeyDeleted:
                    {
                        //Delete ist aufgetreten, wir müssen "re-open" machen
                        registryKeyHandle.Close();
                        this.registryKeyHandle = OpenRegKey();
                        RestartWatch();
                        break;
                    }
            }
        }

        /// <summary>
        /// Re-arms through Catch.All; called from Callback and from the key-deleted path.
        /// </summary>
        private void RestartWatch()
        {
            Catch.All(() =>
            {
                RegNotifyChangeKeyValue(waitEvent, registryKeyHandle);
            });
        }

        /// <summary>
        /// Success and key-deleted return quietly; any other code throws with code, hive and key
        /// appended, e.g. code 5 gives "RegNotifyChangeKeyValue failed Error: 5, Hive:
        /// LocalMachine, Key: &lt;regKey&gt;".
        /// </summary>
        private void CheckResultAndThrowWin32Exception(int result, string message)
        {
            switch (result)
            {
                case NativeMethods.ErrorSuccess:
                case NativeMethods.ErrorKeyDeleted:
                    {
                        return;
                    }
            }
            message = string.Format("{0} Error: {1}, Hive: {2}, Key: {3}", message, result, registryHive, regKey);
            throw new Win32Exception(result, message);
        }

        /// <summary>
        /// Runs on a thread-pool thread per signal: the event is raised first, then
        /// waitingForChanges is cleared so the re-arm is not skipped; after Stop, started is false
        /// and no re-arm happens.
        /// </summary>
        protected void Callback(object state, bool timedOut)
        {
            KeyDataChanged.SafeInvoke(this, EventArgs.Empty);
            waitingForChanges = false;
            if (started)
            {
                RestartWatch();
            }
        }

        /// <summary>
        /// Maps a managed hive to its predefined root handle value; unknown values give
        /// UIntPtr.Zero.
        /// </summary>
        private UIntPtr GetRootRegKey(RegistryHive registryHive)
        {
            switch(registryHive)
            {
                case RegistryHive.ClassesRoot:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_CLASSES_ROOT);
                case RegistryHive.CurrentUser:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_CURRENT_USER);
                case RegistryHive.LocalMachine:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_LOCAL_MACHINE);
                case RegistryHive.Users:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_USERS);
                case RegistryHive.PerformanceData:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_PERFORMANCE_DATA);
                case RegistryHive.CurrentConfig:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_CURRENT_CONFIG);
                case RegistryHive.DynData:
                    return new UIntPtr((uint)NativeMethods.RootRegKeys.HKEY_DYN_DATA);
                default:
                    return UIntPtr.Zero;
            }
        }

        /// <summary>
        /// Cleanup runs through Stop only when disposing is true; with false nothing is done.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the dispose pattern for derived types that add a finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// P/Invoke declarations and Win32 codes; ErrorKeyDeleted is the result returned for a key
        /// marked for deletion.
        /// </summary>
        protected class NativeMethods
        {
            internal const int ErrorSuccess = 0;
            internal const int ErrorKeyDeleted = 1018;

            [Flags]
            internal enum RegNotifyChange : uint
            {
                NAME = 1,
                ATTRIBUTES = 2,
                LAST_SET = 4,
                SECURITY = 8
            }
            internal enum RootRegKeys : uint
            {
                HKEY_CLASSES_ROOT = 0x80000000,
                /// <summary>
                /// Each member after HKEY_CLASSES_ROOT is one greater, so HKEY_LOCAL_MACHINE is
                /// 0x80000002 and HKEY_DYN_DATA 0x80000006.
                /// </summary>
                HKEY_CURRENT_USER,
                HKEY_LOCAL_MACHINE,
                HKEY_USERS,
                HKEY_PERFORMANCE_DATA,
                HKEY_CURRENT_CONFIG,
                HKEY_DYN_DATA
            }

            [DllImport("Advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue")]
            internal static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool watchSubtree, RegNotifyChange notifyFilter, IntPtr hEvent, bool asynchronous);

            [Flags]
            internal enum RegOption
            {
                NonVolatile = 0,
                Volatile = 1,
                CreateLink = 2,
                BackupRestore = 4,
                OpenLink = 8
            }

            /// <summary>
            /// Access-right flags; the watcher asks only for Notify plus at most one WOW64 view
            /// bit.
            /// </summary>
            [Flags]
            internal enum RegSAM
            {
                QueryValue = 0x00000001,
                SetValue = 0x00000002,
                CreateSubKey = 0x00000004,
                EnumerateSubKeys = 0x00000008,
                Notify = 0x00000010,
                CreateLink = 0x00000020,
                WOW64_32Key = 0x00000200,
                WOW64_64Key = 0x00000100,
                WOW64_Res = WOW64_32Key | WOW64_64Key,
                Read = 0x00020000 | QueryValue | EnumerateSubKeys | Notify,
                Write = 0x00020000 | SetValue | CreateSubKey,
                Execute = Read,
                AllAccess = 0x000f0000 | Read | Write | Execute | CreateLink | WOW64_Res
            }

            /// <summary>
            /// Lpdwdisposition
            /// </summary>
            internal enum RegResult
            {
                CreatedNewKey = 0x00000001,
                OpenedExistingKey = 0x00000002
            }

            /// <summary>
            /// The error comes back as the return value, which callers check; the LinkDemand for
            /// unmanaged code is what the CA2122 suppressions on callers relate to.
            /// </summary>
            [DllImportAttribute("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Unicode, SetLastError = true)]
            [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
            internal static extern int RegCreateKeyEx(
                UIntPtr hKey,
                string lpSubKey,
                int reserved,
                string lpClass,
                RegOption dwOptions,
                RegSAM samDesired,
                IntPtr lpSecurityAttributes,
                out SafeRegistryHandle phkResult,
                out RegResult lpdwDisposition);
        }

    }
}
