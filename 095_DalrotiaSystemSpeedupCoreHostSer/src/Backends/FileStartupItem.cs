/*
 * Holds a startup entry that lives as a file, with its target, arguments, owning user and backup
 * path. Equality and the hash use only ItemFileName, compared case-sensitively. Both throw when
 * this item's ItemFileName is null, so set it before adding the item to a hashed set.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    public class FileStartupItem : StartupItemBase, IFileStartupItem
    {
        public string CmdArgs { get; set; }
        public string ItemFileName { get; set; }
        public string TargetFileName { get; set; }
        public string UserName { get; set; }

        public string BackupFile { get; set; }

        public override int GetHashCode()
        {
            return ItemFileName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FileStartupItem item))
            {
                return false;
            }

            return ItemFileName.Equals(item.ItemFileName);
        }
    }
}
