/*
 * Launches outside tools for a given location and returns success as a bool instead of throwing:
 * the registry editor opened at a key, the shell for a file or folder, and a web search for a
 * name. It also checks folder access rights and shows a navigation error. The registry and
 * explorer launches turn off WOW64 file-system redirection only around the process start and
 * restore it in a finally block. OpenInExplorer launches nothing unless CanAccessFolder passes
 * first.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Win32;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public static class FileHelper
    {
        public static bool OpenInRegistry(string registryLocation)
        {
            // Blank or null input returns false before the registry is written or any process is
            // started.
            if (String.IsNullOrWhiteSpace(registryLocation))
                return false;

            // The editor's last-key value is written before launching it. A trailing backslash is
            // trimmed, so "HKEY_CURRENT_USER\Software\" is stored as
            // "Computer\HKEY_CURRENT_USER\Software".
            Registry
                .SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Regedit",
                    "Lastkey",
                    "Computer\\" + registryLocation.TrimEnd('\\'), RegistryValueKind.String);

            IntPtr wow64Value = IntPtr.Zero;
            var wow64 = Wow64.Wow64DisableWow64FsRedirection(ref wow64Value);
            try
            {
                ProcessLauncher.StartAs(
                    Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), "regedit.exe"), "/m", null);
            }
            finally
            {
                // Redirection is reverted only when the disable call returned true, so the saved
                // value is used only if that call filled it in. The finally block runs even when
                // the launch throws.
                if (wow64)
                {
                    Wow64.Wow64RevertWow64FsRedirection(wow64Value);
                }
            }

            // True means the launch call returned; it does not say whether the editor actually
            // showed the key.
            return true;
        }

        public static bool Open(string path, string fileName)
        {
            try
            {
                // UseShellExecute lets the shell open the combined path with the program
                // associated with it. Any exception, such as a missing file, yields false.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(path, fileName)) { UseShellExecute = true });
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool OpenInExplorer(string path, string fileName)
        {
            if (!CanAccessFolder(path))
            {
                return false;
            }

            var openFolderOnly = string.IsNullOrEmpty(fileName);
            // For path "C:\Temp" and file "a.txt" the arguments become /e,/select,"C:\Temp\a.txt".
            // With no file name, only the quoted folder path is passed.
            var arguments = openFolderOnly ? "\"" + path + "\"" : "/e,/select,\"" + Path.Combine(path, fileName) + "\"";

            IntPtr wow64Value = IntPtr.Zero;
            var wow64 = Wow64.Wow64DisableWow64FsRedirection(ref wow64Value);
            try
            {
                // The target is checked again here, and a missing folder or file returns false.
                // The finally block still restores redirection on that path.
                if (openFolderOnly && Directory.Exists(path))
                {
                    System.Diagnostics.Process.Start(arguments);
                }
                else if (!openFolderOnly && File.Exists(Path.Combine(path, fileName)))
                {
                    System.Diagnostics.Process.Start(Path.GetFileNameWithoutExtension(Impersonate.GetExplorerName()),
                        arguments);
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (wow64)
                {
                    Wow64.Wow64RevertWow64FsRedirection(wow64Value);
                }
            }

            return true;
        }

        public static bool SearchInGoogle(string name)
        {
            try
            {
                // A null name searches for an empty string. The escaped text is appended to the
                // localized URL prefix, so "my app" is sent as "my%20app".
                System.Diagnostics.Process.Start(Localization.WebSearchURL + Uri.EscapeDataString(name ?? string.Empty));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void ShowCannotNavigateToLocationError(IMessageBox messageBox)
        {
            // The message box call is handed to TaskFactory.Start under this name instead of being
            // made directly here.
            TaskFactory.Start("ShowCannotNavigateToLocationError", () =>
            {
                messageBox.Show(Localization.CannotNavigateToLocationError, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            });

        }

        public static bool CanAccessFolder(string path, bool canDelete = false)
        {
            try
            {
                var userSecurity = new UserSecurity();
                // Both ReadData and Read must be granted. Delete is also required only when
                // canDelete is true.
                bool result = userSecurity.HasAccess(new DirectoryInfo(path), FileSystemRights.ReadData) &&
                               userSecurity.HasAccess(new DirectoryInfo(path), FileSystemRights.Read);

                if (canDelete)
                {
                    bool delete = userSecurity.HasAccess(new DirectoryInfo(path), FileSystemRights.Delete);
                    return result && delete;
                }
                else
                {
                    return result;
                }                
            }
            catch (Exception e)
            {
                // Any failure, including a null or malformed path rejected by DirectoryInfo, is
                // logged at verbose level and treated as no access.
                Log.Verbose(LogModule.ProcessSpeedup, $"Error checking access rights for folder ({path}): {e.Message}");
                return false;
            }
        }
    }
}
