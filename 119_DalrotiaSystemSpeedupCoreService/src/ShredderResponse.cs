/*
 * Carries shredder deletion progress and finished event arguments in one response.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ShredderResponse : DefaultResponse
    {
        public DeletionProgressEventArgs ProgressArgs { get; set; }
        public DeletionFinishedEventArgs FinishedArgs { get; set; }
    }
}
