 /*
  * Shred request: the files, the ShredderMethods to use, and flags for SSD trim, SSD shred and
  * hidden system items.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class FileShredderArgs
        : DefaultArgs
    {       
        /// <summary>
        /// Leaves FileNames null and DeletionMethod at its zero value.
        /// </summary>
        public FileShredderArgs()
        {

        }

        /// <summary>
        /// Stores the caller's list itself, not a copy.
        /// </summary>
        public FileShredderArgs(List<String> fileName, ShredderMethods deletionMethodInput)
        {
            this.DeletionMethod = deletionMethodInput;
            this.FileNames = fileName;
        }

        #region Public members

        public List<String> FileNames { get; set; }
        public ShredderMethods DeletionMethod { get; set; }
        public bool TrimSSD { get; set; }
        public bool ShredSSD { get; set; }
        public bool DeleteHiddenSystem { get; set; }

        #endregion
    }
}
