/*
 * Serializable response bundling partition shredder progress, finished and physical-disk event
 * arguments, each null until assigned.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface.Response
{
    [Serializable]
    public class PartitionShredderResponse : DefaultResponse
    {
        public PartitionShredderProgressEventArgs ProgressArgs { get; set; }
        public PartitionShredderFinishedEventArgs FinishedArgs { get; set; }
        public PartitionShredderQueryAllPhysicalDisksEventArgs DisksArgs { get; set; }
    }
}
