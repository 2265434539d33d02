/*
 * Reply carrying the excluded-process list, the result type of
 * IProcessExclusionService.GetExcludedProcesses.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ExcludedProcessesResponse : DefaultResponse
    {
        public ExcludedProcesses ExcludedProcesses { get; set; }
    }
}
