/*
 * Models the boot items kept in the boot store. BootStoreSimpleItem holds a title with its
 * original and optimized states, and BootStoreItem adds the id, kind, flags, target and system
 * details. Key derives a content hash from the kind, title and attributes, and Clone makes a
 * shallow copy.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreSimpleItem
    {
        public string Title { get; set; }

        public BootStoreItemState OriginalState { get; set; }

        public BootStoreItemState OptimizedState { get; set; }
    }

    [Serializable]
    public class BootStoreItem : BootStoreSimpleItem
    {
        public long Id { get; set; }

        public BootStoreItemKind Kind { get; set; }

        public string Publisher { get; set; }

        public bool IsNew { get; set; }

        public bool IsSystem { get; set; }

        public bool IsValid { get; set; }

        public bool InitiallyValid { get; set; }

        public string UserName { get; set; }

        public string TargetFile { get; set; }

        public string TargetIcon { get; set; }

        public string TargetArgs { get; set; }

        public string SystemEntry { get; set; }

        public string SystemPath { get; set; }

        public string SystemRestore { get; set; }

        public int SystemAttributes { get; set; }

        /// <summary>
        /// Key is recomputed on each read and is not stored, so it changes whenever Kind, Title or
        /// SystemAttributes change. Id and the other members have no effect on it. Two items with
        /// equal Kind, Title and SystemAttributes get the same Key even when their Ids differ.
        /// </summary>
        public string Key
        {
            get
            {
                // String.Concat turns Kind into its enum name and SystemAttributes into decimal
                // digits, and a null Title adds nothing. For example, Title "Notes" with
                // attributes 4 yields the kind name followed by "Notes4".
                string keyStr = String.Concat(Kind, Title, SystemAttributes);

                using (MD5 md5 = MD5.Create())
                {
                    // Build a string with the name and set it in the binary format of the hash.
                    md5.Initialize();
                    // The input is hashed as UTF-8 bytes. Each of the 16 MD5 bytes then becomes
                    // two uppercase hex digits, so the Key is 32 characters long.
                    md5.ComputeHash(Encoding.UTF8.GetBytes(keyStr));

                    // transform the hash to an ascii string
                    return String.Concat(md5.Hash.Select(x => x.ToString("X2")));
                }
            }
        }

        public bool IsChanged { get; set; }

        public bool IsChecked { get; set; }

        /// <summary>
        /// MemberwiseClone copies each field, so reference-typed members such as the strings are
        /// shared with the copy, not duplicated.
        /// </summary>
        public BootStoreItem Clone()
        {
            return (BootStoreItem)this.MemberwiseClone();
        }
    }
}
