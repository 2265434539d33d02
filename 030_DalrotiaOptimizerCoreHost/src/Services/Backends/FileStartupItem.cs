/*
 * Holds a startup entry backed by a file, with its command target, arguments, owning user and
 * backup path; its identity rests on ItemFileName alone.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.Backends
{
    public class FileStartupItem : StartupItemBase, IFileStartupItem
    {
        #region IFileStartupItem Members

        public string CmdArgs
        {
            get;
            set;
        }

        public string ItemFileName
        {
            get;
            set;
        }

        public string TargetFileName
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string BackupFile
        {
            get;
            set;
        }
        #endregion


        /// <summary>
        /// Hash and equality both use only ItemFileName, so two items with the same path count as
        /// one in sets or dictionaries even if their targets differ; ItemFileName must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return ItemFileName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            FileStartupItem other = obj as FileStartupItem;
            if (null == other)
            {
                return false;
            }
            return ItemFileName.Equals(other.ItemFileName);
        }
    }
}
