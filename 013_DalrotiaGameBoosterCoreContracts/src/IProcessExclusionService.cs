/*
 * Manages the excluded-process list. It reads the list, adds or removes single entries or whole
 * lists, and returns the processes not excluded as plain name strings.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IProcessExclusionService
    {
        ExcludedProcessesResponse GetExcludedProcesses();

        DefaultResponse AddProcessToExclusion(ProcessInfo processName);
        DefaultResponse RemoveProcessFromExclusion(ProcessInfo processName);


        DefaultResponse AddProcessToExclusion(List<ProcessInfo> processNames);
        DefaultResponse RemoveProcessFromExclusion(List<ProcessInfo> processNames);

        ProcessesResponse GetProcessesNotExcluded();
    }
}
