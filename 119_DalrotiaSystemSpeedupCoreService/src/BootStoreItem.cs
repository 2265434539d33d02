using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Container of an boot Item
    /// </summary>
    [Serializable]
    public class BootStoreItem
    {
        /// <summary>
        /// Global unique identifier of this object
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Kind is part of Key, so changing it changes the item's key.
        /// </summary>
        public BootStoreItemKind Kind { get; set; }
        /// <summary>
        /// Title is part of Key; items with equal kind, title and attributes share a key.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Original state of the boot item
        /// </summary>
        public BootStoreItemState OriginalState { get; set; }

        /// <summary>
        /// State of the boot item to be applied during next optimization
        /// </summary>
        public BootStoreItemState OptimizedState { get; set; }

        /// <summary>
        /// Name of the author/organization
        /// </summary>
        public string Publisher { get; set; }
        public bool IsNew { get; set; }
        public bool IsSystem { get; set; }

        /// <summary>
        /// Flag ofr parsing errors
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// Validity before any later parsing, kept apart from IsValid.
        /// </summary>
        public bool InitiallyValid { get; set; }

        public string UserName { get; set; }
        public string TargetFile { get; set; }
        public string TargetIcon { get; set; }
        public string TargetArgs { get; set; }

        public string SystemEntry { get; set; }
        public string SystemPath { get; set; }
        public string SystemRestore { get; set; }
        /// <summary>
        /// Attribute bits; part of Key, so changing them gives a new key.
        /// </summary>
        public int SystemAttributes { get; set; }

        /// <summary>
        /// Stable text key built from kind, title and attributes, unlike the numeric Id.
        /// </summary>
        public string Key
        {
            get
            {
                // Values are joined without a separator, so for example "Run"+"A1"+"2" and
                // "Run"+"A"+"12" give the same string and key.
                string str = Kind.ToString() + Title + SystemAttributes.ToString();
                using (MD5 cryptoMD5 = MD5.Create())
                {
                    cryptoMD5.Initialize();
                    cryptoMD5.ComputeHash(Encoding.UTF8.GetBytes(str));
                    // Hash bytes as uppercase hex, 32 characters for MD5.
                    return string.Concat(cryptoMD5.Hash.Select(x => x.ToString("X2")));
                }
            }
        }

        /// <summary>
        /// Flag indicating changes from the last action
        /// </summary>
        public bool IsChanged { get; set; }
        /// <summary>
        /// Flag for the check box in Windows Speed Up Interface
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// Additional information about the boot item to present it to the
        /// user in Windows Speed Up Interface
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Shallow copy: string and value members are shared or copied, so the clone can be edited
        /// without touching value fields of the source.
        /// </summary>
        public BootStoreItem Clone()
        {
            return (BootStoreItem)MemberwiseClone();
        }
    }
}
