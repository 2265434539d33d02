/*
 * Carries the string id of the browser whose privacy information is requested.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class PrivacyBrowserGetInfoArgs : DefaultArgs
    {
        /// <summary>
        /// Browser's identifier
        /// </summary>
        public string Id { get; set; }
    }
}
