/*
 * Serializable request message carrying the application type to query and a user security
 * identifier string.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ApplicationQueryArgs : DefaultArgs
    {
        public ApplicationType RequestedApplicationType { get; set; }

        /// <summary>
        /// user sid
        /// </summary>
        public string UserSecurityId { get; set; }
    }
}
