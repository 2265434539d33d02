/*
 * Finds file-system paths that lead somewhere other than where they appear to, and deletes them;
 * it can also lock a path's ACL down to Administrators and LocalSystem. SecurePath first resolves
 * the directory through GetRealPath and IsActualPath, then checks each top-level file with
 * IsSymbolicLink and IsHardLink, and removes offenders with DeleteFileOrDirectory. The checks
 * treat failure as a harmless answer: the link tests return false, GetRealPath returns its input,
 * and deletion ignores errors. RestrictAcl runs on its own and reports failure through the log and
 * a false result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class FileSystemSecurityHelper
    {
        /// <summary>
        /// Mirrors the Win32 BY_HANDLE_FILE_INFORMATION layout; each FILETIME takes 8 bytes, so the
        /// offsets step 4, 12, 20, 28. Only NumberOfLinks is read here.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FileInformation
        {
            [FieldOffset(0)]
            public UInt32 FileAttributes;
            [FieldOffset(4)]
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            [FieldOffset(12)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            [FieldOffset(20)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            [FieldOffset(28)]
            public UInt32 VolumeSerialNumber;
            [FieldOffset(32)]
            public UInt32 FileSizeHigh;
            [FieldOffset(36)]
            public UInt32 FileSizeLow;
            [FieldOffset(40)]
            public UInt32 NumberOfLinks;
            [FieldOffset(44)]
            public UInt32 FileIndexHigh;
            [FieldOffset(48)]
            public UInt32 FileIndexLow;
        }

        /// <summary>
        /// Zero desired access opens a handle that can only query metadata, not read or write
        /// content.
        /// </summary>
        private const FileAccess NoAccess = 0;
        /// <summary>
        /// Backup semantics is required for CreateFile to open a directory handle.
        /// </summary>
        private const FileAttributes BackupSemantics = (FileAttributes)0x02000000;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(SafeFileHandle hFile, out FileInformation lpFileInformation);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile([MarshalAs(UnmanagedType.LPTStr)] string filename, [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// With flags 0 the result comes back with a \\?\ prefix, which GetRealPath strips.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetFinalPathNameByHandleW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetFinalPathNameByHandle([In] IntPtr hFile, [Out] StringBuilder lpszFilePath, [In] int cchFilePath, [In] int dwFlags);

        private static readonly WellKnownSidType[] AllowedSids = new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid };

        /// <summary>
        /// Checks only files directly in the directory, not subdirectories; a null pattern matches
        /// all of them. A directory whose resolved location differs is removed without inspecting
        /// its files.
        /// </summary>
        public static void SecurePath(string path, string searchPattern = null)
        {
            if (!Directory.Exists(path))
                return;

            // For example, if C:\Data\Cache is a junction to D:\Other, GetRealPath returns
            // D:\Other, the names differ, and the junction is deleted.
            if (!IsActualPath(path))
            {
                DeleteFileOrDirectory(path);
                return;
            }

            var files = Directory.GetFiles(path, searchPattern ?? "*.*", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                if (IsSymbolicLink(file) || IsHardLink(file))
                {
                    DeleteFileOrDirectory(file);
                }
            }
        }

        /// <summary>
        /// The ReparsePoint attribute is set for any reparse point, not only symbolic links;
        /// directories return false because File.Exists is false for them.
        /// </summary>
        public static bool IsSymbolicLink(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                    return false;

                var fileInfo = new FileInfo(fileName);
                return fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A file counts as hard-linked when more than one directory entry points at it. Any
        /// failure, such as a file that cannot be opened, yields false.
        /// </summary>
        public static bool IsHardLink(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                    return false;

                using (var handle = CreateFile(fileName, FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)0, IntPtr.Zero))
                {
                    if (handle.IsInvalid)
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    if (!GetFileInformationByHandle(handle, out var finfos))
                        throw new IOException("GetFileInformationByHandle has failed on " + fileName);
                    return finfos.NumberOfLinks > 1;
                }
            }
            catch
            {
                return false;
            }
        }

        public static string GetRealPath(string path)
        {
            try
            {
                if (!Directory.Exists(path) && !File.Exists(path))
                    throw new IOException("Path not found");

                // DirectoryInfo.FullName turns a relative path into an absolute one and works for
                // files as well as directories.
                using (var handle = CreateFile((new DirectoryInfo(path)).FullName, NoAccess, FileShare.Write, IntPtr.Zero, FileMode.Open, BackupSemantics, IntPtr.Zero))
                {
                    if (handle.IsInvalid)
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

                    var builder = new StringBuilder(512);
                    if (GetFinalPathNameByHandle(handle.DangerousGetHandle(), builder, builder.Capacity, 0) < 0)
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

                    // Removes the \\?\ prefix so the result can be compared with an ordinary path:
                    // \\?\C:\Data becomes C:\Data.
                    if (builder.Length >= 4 && builder[0] == '\\' && builder[1] == '\\' && builder[2] == '?' && builder[3] == '\\')
                        return builder.ToString().Substring(4);

                    return builder.ToString();
                }
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Both checks run because the name may be either kind; Directory.Delete is not recursive,
        /// so a non-empty directory fails silently.
        /// </summary>
        public static void DeleteFileOrDirectory(string fileName)
        {
            try
            {
                if (Directory.Exists(fileName))
                    Directory.Delete(fileName);
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            catch {}
        }

        /// <summary>
        /// Protecting the rules with preserveInheritance false drops every inherited entry and
        /// stops further inheritance from the parent.
        /// </summary>
        private static void RemoveInheritance(string path, bool isDirectory)
        {
            if (isDirectory)
            {
                var directoryInfo = Directory.GetAccessControl(path);
                directoryInfo.SetAccessRuleProtection(true, false);
                Directory.SetAccessControl(path, directoryInfo);
            }
            else
            {
                var fileSecurity = File.GetAccessControl(path);
                fileSecurity.SetAccessRuleProtection(true, false);
                File.SetAccessControl(path, fileSecurity);
            }
        }

        /// <summary>
        /// Removes inheritance, then re-reads the descriptor so the inherited rules are already
        /// gone. It then strips every remaining explicit rule and grants full control only to
        /// Administrators and LocalSystem. The new rules carry no inheritance flags, so on a
        /// directory they do not propagate to its children.
        /// </summary>
        public static bool RestrictAcl(string path)
        {
            try
            {
                var isDirectory = (new FileInfo(path).Attributes & FileAttributes.Directory) == FileAttributes.Directory;
                RemoveInheritance(path, isDirectory);

                FileSystemSecurity fileSecurity;
                if (isDirectory)
                    fileSecurity = Directory.GetAccessControl(path);
                else
                    fileSecurity = File.GetAccessControl(path);

                var rules = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in rules)
                {
                    fileSecurity.RemoveAccessRuleSpecific(rule);
                }
            
                foreach (var sid in AllowedSids)
                {
                    // Translating the SID to an account name gives the localized group name; a
                    // null domain SID is accepted for these built-in identities.
                    var account = (NTAccount)new SecurityIdentifier(sid, null).Translate(typeof(NTAccount));
                    var rule = new FileSystemAccessRule(account, FileSystemRights.FullControl, AccessControlType.Allow);
                    fileSecurity.AddAccessRule(rule);
                }
            
                if (isDirectory)
                    Directory.SetAccessControl(path, (DirectorySecurity)fileSecurity);
                else
                    File.SetAccessControl(path, (FileSecurity)fileSecurity);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Service, $"Can't change ACL for {path}, error: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Missing directories count as actual. Comparison ignores case and trailing backslashes,
        /// so C:\Data\ matches a resolved C:\Data. A relative input never matches, because the
        /// resolved path is absolute, unless resolution fails and the input is returned unchanged.
        /// </summary>
        public static bool IsActualPath(string path)
        {
            if (!Directory.Exists(path))
                return true;

            return GetRealPath(path).TrimEnd('\\').Equals(path.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Unlike IsActualPath, this also rejects reparse points and files with several links, even
        /// when the resolved name matches.
        /// </summary>
        public static bool IsActualFileName(string fileName)
        {
            if (!File.Exists(fileName))
                return true;

            return !IsSymbolicLink(fileName) && !IsHardLink(fileName) &&
                   GetRealPath(fileName).TrimEnd('\\').Equals(fileName.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
