using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing information about FileNames,deletionmethodinput.
    /// Used by FileShredder services.
    /// </summary>
    [Serializable]
    public class FileShredderArgs : DefaultArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileShredderArgs" /> class.
        /// </summary>
        public FileShredderArgs()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileShredderArgs"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="deletionMethodInput">The deletion method input.</param>
        public FileShredderArgs(List<string> fileName,ShredderMethods deletionMethodInput)
        {
            // Both values come straight from the caller; the list is stored, not copied.
            DeletionMethod = deletionMethodInput;
            // A null list stays null here.
            FileNames = fileName;
        }

        /// <summary>
        /// Gets or sets the filenames.
        /// </summary>
        /// <value>
        /// The filenames.
        /// </value>
        public List<string> FileNames { get; set; }

        /// <summary>
        /// Gets or sets the deletion method.
        /// </summary>
        /// <value>
        /// The deletion method.
        /// </value>
        public ShredderMethods DeletionMethod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [trim SSD].
        /// </summary>
        /// <value>
        /// <c>true</c> if [trim SSD]; otherwise, <c>false</c>.
        /// </value>
        public bool TrimSSD { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [shred SSD].
        /// </summary>
        /// <value>
        /// <c>true</c> if [shred SSD]; otherwise, <c>false</c>.
        /// </value>
        public bool ShredSSD { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [delete hidden system].
        /// </summary>
        /// <value>
        /// <c>true</c> if [delete hidden system]; otherwise, <c>false</c>.
        /// </value>
        public bool DeleteHiddenSystem { get; set; }

        /// <summary>
        /// Unsigned, unlike the int session ids in other requests.
        /// </summary>
        public uint SessionId { get; set; }
    }

    /// <summary>
    /// Arguments containing information about deletecanceledfile.
    /// Used by FileShredder services.
    /// </summary>
    [Serializable]
    public class FileCancelArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets whether the canceled file is to be deleted.
        /// </summary>
        public bool? DeleteCanceledFile { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileCancelArgs"/> class.
        /// </summary>
        /// <param name="deleteCanceledFile">The delete canceled file.</param>
        public FileCancelArgs(bool? deleteCanceledFile)
        {
            // Null is kept as given, so three states are possible.
            DeleteCanceledFile = deleteCanceledFile;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileCancelArgs"/> class.
        /// </summary>
        public FileCancelArgs()
        {
            // Default is false, not null: a plain cancel keeps the canceled file undeleted.
            DeleteCanceledFile = false;
        }
    }
}
