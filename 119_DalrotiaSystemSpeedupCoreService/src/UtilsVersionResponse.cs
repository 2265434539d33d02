/*
 * Serializable response carrying a version as a string.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UtilsVersionResponse : DefaultResponse
    {
        public string Version { get; set; }
    }
}
