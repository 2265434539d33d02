/*
 * Describes one installed application as a serializable record, covering its identity, size,
 * version, install location, publisher, uninstall and help data, and whether it offers repair or
 * modify actions with their paths.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ApplicationItem
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public string Version { get; set; }
        public DateTime InstallDate { get; set; }
        public string InstallPath { get; set; }
        public string Publisher { get; set; }
        public string UninstallString { get; set; }
        public string HelpLink { get; set; }
        public string RegistryLocation { get; set; } //only for knowledge if in x64 or Wow6432Node
        public string FullName { get; set; } //Name + Version + Publisher
        /// <summary>
        /// Starts as an empty array rather than null, so a record that never gets an icon still
        /// yields a zero-length byte array.
        /// </summary>
        public byte[] Icon { get; set; } = new byte[0];
        public bool IsRepair { get; set; }
        public bool IsModify { get; set; }
        public string ModifyPath { get; set; }
        public string RepairPath { get; set; }
        public ApplicationType ApplicationType { get; set; }
    }
}
