/*
 * Reports one step of a batch uninstall: id, index and success of the finished uninstallation, the
 * next one's id and index, and the total count.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UninstallationProgressResponse : DefaultResponse
    {
        public uint UninstallationId { get; set; }
        public bool UninstallationSucceeded { get; set; }
        public uint UninstallationIndex { get; set; }
        public uint NextUninstallationId { get; set; }
        public uint NextUninstallationIndex { get; set; }
        public uint TotalUninstallations { get; set; }
    }
}
