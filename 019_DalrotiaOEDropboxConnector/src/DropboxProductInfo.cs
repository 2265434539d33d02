/*
 * Reports whether Dropbox is installed for a given Windows user and which file version it has.
 * Both public queries first validate the SID, then rely on GetDropboxExePath. That method reads
 * the InstallPath value under the user's HKEY_USERS hive through the injected registry accessor
 * and confirms Dropbox.exe exists through the injected file wrapper. MEF supplies both
 * dependencies through the importing constructor and exports the class as IDropboxProductInfo.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Dalrotia.OE.DropboxConnector.Interface;
using Dalrotia.OE.WinCore.Interface;

#pragma warning disable 1591
// ReSharper disable once CheckNamespace
namespace Dalrotia.OE.DropboxConnector
{
    [Export(typeof(IDropboxProductInfo))]
    public class DropboxProductInfo : IDropboxProductInfo
    {
        private const string DropboxExe = "Dropbox.exe";

        private readonly IRegistryAccess registryAccess;
        private readonly ISystemIOWrapper systemIoWrapper;

        [ImportingConstructor]
        public DropboxProductInfo(IRegistryAccess registryAccess, ISystemIOWrapper systemIoWrapper)
        {
            this.registryAccess = registryAccess;
            this.systemIoWrapper = systemIoWrapper;
        }

        /// <summary>
        /// Determines whether Dropbox is installed
        /// </summary>
        /// <param name="userSid">The SID of the user installation to check.</param>
        /// <returns>true, if Dropbox is installed</returns>
        public bool IsInstalledForUser(string userSid)
        {
            this.VerifyArguments(userSid);
            string pathDummy;
            // Only the boolean matters here; the resolved path is discarded.
            if (GetDropboxExePath(userSid, out pathDummy))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets the version of Dropbox (null if not installed)
        /// </summary>
        /// <param name="userSid">The SID of the user installation to check.</param>
        /// <returns>Dropbox version</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
                                                    Justification = "This call site is trusted.")]
        public string GetVersion(string userSid)
        {
            this.VerifyArguments(userSid);
            string path;
            if (GetDropboxExePath(userSid, out path))
            {
                // The version comes from the executable's version resource, not the registry, so
                // it reflects the file actually found.
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }

            return null;
        }

        public bool GetDropboxExePath(string userSid, out string dropboxExePath)
        {
            // For a SID of S-1-5-21-1, the key read is HKEY_USERS\S-1-5-21-1\Software\Dropbox; an
            // InstallPath of C:\Dropbox\bin then gives C:\Dropbox\bin\Dropbox.exe.
            var installPath = this.registryAccess.GetValue("HKEY_USERS\\" + userSid + @"\Software\Dropbox", "InstallPath");
            if (!string.IsNullOrEmpty(installPath))
            {
                var dropboxPath = Path.Combine(installPath, DropboxExe);

                if (this.systemIoWrapper.FileExists(dropboxPath))
                {
                    dropboxExePath = dropboxPath;
                    return true;
                }
            }

            // On failure the out value is an empty string rather than null, so callers should test
            // the return value.
            dropboxExePath = string.Empty;
            return false;
        }

        private void VerifyArguments(string userSid)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");
            // Null is already rejected above, so this only catches the empty string.
            if (string.IsNullOrEmpty(userSid))
                throw new ArgumentException("user SID is empty", "userSid");
        }
    }
}
