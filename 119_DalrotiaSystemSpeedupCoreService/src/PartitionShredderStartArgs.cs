using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the feature to perform, the paths to be shredded,
    /// the deletionmethod and the label of the shredded disk.
    /// Used by PartitionShredder services.
    /// </summary>
    [Serializable]
    public class PartitionShredderArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the feature to be performed.
        /// </summary>
        public ShreddingFeature Feature { get; set; }
        /// <summary>
        /// Gets or sets the paths.
        /// </summary>
        public List<string> Paths { get; set; }
        /// <summary>
        /// Gets or sets the deletionmethods.
        /// </summary>
        public ShredderMethods DeletionMethod { get; set; }

        /// <summary>
        /// Label of the disk being shredded, carried with the request alongside the chosen paths
        /// and method.
        /// </summary>
        public string ShreddedDiskLabel { get; set; }
    }

    /// <summary>
    /// holds information about current progress of PartitionShredder
    /// Used by PartitionShredder services.
    /// </summary>
    [Serializable]
    public class PartitionShredderProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the currentpartition.
        /// </summary>
        public string CurrentPartition { get; set; }
        /// <summary>
        /// Gets or sets the progress in promile
        /// </summary>
        public double ProgressPromille { get; set; }
    }

    /// <summary>
    /// Holds the result of PartitionShredder once it has finished.
    /// Used by PartitionShredder services.
    /// </summary>
    [Serializable]
    public class PartitionShredderFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the list of partitions that is having errorpaths.
        /// </summary>
        public List<FailedEntry> ErrorPartitions { get; set; }
        /// <summary>
        /// Gets or sets the list of partitions that have been processed.
        /// </summary>
        public List<string> ProcessedPartitions { get; set; }
        /// <summary>
        /// Gets or sets the list of partitions left out to be scanned.
        /// </summary>
        public List<string> RemainingPartitions { get; set; }
    }

    /// <summary>
    /// Holds the unique disk serialnumbers of all physical disks connected
    /// to the system.
    /// Used by PartitionShredder services.
    /// </summary>
    [Serializable]
    public class PartitionShredderQueryAllPhysicalDisksEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets list of all physical disks available.
        /// </summary>
        public List<string> Disks { get; set; }
    }
}
