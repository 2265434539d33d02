/*
 * Returns the id of the uninstallation currently in progress.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UninstallationStatusResponse : DefaultResponse
    {
        public uint CurrentUninstallationId { get; set; }
    }
}
