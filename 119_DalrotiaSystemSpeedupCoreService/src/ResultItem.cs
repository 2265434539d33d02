using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Shared UI state: Checked compared with DefaultChecked shows whether the user changed the
    /// selection.
    /// </summary>
    [Serializable]
    public class ResultItemsCommonData
    {
        /// <summary>
        /// Item state in UI
        /// </summary>
        public bool Checked;
        /// <summary>
        /// If it should be checked by default
        /// for example during Repair, if checkt by default
        /// Good fr establishing if it was unchecked by user
        /// </summary>
        public bool DefaultChecked; 
        /// <summary>
        /// Item name visible in UI
        /// </summary>
        public string Caption;
    }

    /// <summary>
    /// Id is the key the UI sends back over IPC to act on this issue.
    /// </summary>
    [Serializable]
    public class ResultItem : ResultItemsCommonData
    {
        /// <summary>
        /// Issue number, id for querying IPC
        /// </summary>
        public long Id;
        /// <summary>
        /// Any warning shown in UI
        /// </summary>
        public string Warning;
    }

    /// <summary>
    /// Issue that carries its backend type, so the matching backend can handle it again.
    /// </summary>
    [Serializable]
    public class MixedResultItem : ResultItem
    {
        /// <summary>
        /// The backend needed to create this issue, value = ResultItemType
        /// </summary>
        public System.Type OriginalType;
        /// <summary>
        /// for file paremeters like deleting oldest files in %temp%
        /// </summary>
        public long Size;
        /// <summary>
        /// for file paremeters like deleting oldest files in %temp%
        /// </summary>
        public string Path;
        /// <summary>
        /// for handling results also need additionnal data like path and filename i.e.
        /// </summary>
        public string Name;
        /// <summary>
        /// Eg count of files that were cleaned in one issue block
        /// </summary>
        public long ItemsCount;
    }

    /// <summary>
    /// File-based issue; ItemsCount counts the files that are grouped into one issue block.
    /// </summary>
    [Serializable]
    public class FileResultItem : ResultItem
    {
        public long Size;
        //file parameters parameterised search
        public string Path;
        public string FileName;
        /// <summary>
        /// Eg count of files that were cleaned in one issue block
        /// </summary>
        public long ItemsCount;
    }

    /// <summary>
    /// Registry issue, given by its key and item.
    /// </summary>
    [Serializable]
    public class RegistryResultItem : ResultItem
    {
        public string Item;
        public string Key;
    }

    /// <summary>
    /// Database issue with the value that was found and its size.
    /// </summary>
    [Serializable]
    public class DatabaseResultItem : ResultItem
    {
        public string Database;
        public string Value;
        public long Size;
    }

    /// <summary>
    /// Startup entry; CurrentStatus and NewStatus differ when the user asks for a change.
    /// </summary>
    [Serializable]
    public class StartupResultItem : ResultItem
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public BootStoreItemState CurrentStatus { get; set; }
        public BootStoreItemState NewStatus { get; set; }
    }
}
