/*
 * Serializable reply carrying the progress and the finished event arguments of a deletion; both
 * start null.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ShredderResponse : DefaultResponse
    {
        public DeletionProgressEventArgs ProgressArgs { get; set; }
        public DeletionFinishedEventArgs FinishedArgs { get; set; }
    }
}
