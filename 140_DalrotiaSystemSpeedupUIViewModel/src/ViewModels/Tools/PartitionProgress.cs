/*
 * Holds the mutable shredding state of one path: its total, free and remaining sizes, its feature,
 * whether it has finished, and the error it ended with.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    internal class PartitionProgress
    {
        public string Path { get; set; }
        public long Size { get; set; }
        public long FreeSize { get; set; }
        public long RemainingSize { get; set; }
        public ShreddingFeature Feature { get; set; }
        public bool IsDone { get; set; }
        public DeletionErrors Error { get; set; }
    }
}
