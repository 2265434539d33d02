/*
 * Serializable response that extends DefaultResponse with the name of a pipe.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ConnectionCreateServiceResponse : DefaultResponse
    {
        public string PipeName { get; set; }
    }
}
