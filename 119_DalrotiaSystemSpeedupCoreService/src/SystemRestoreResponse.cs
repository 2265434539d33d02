/*
 * Serializable response giving a system restore result and an integer error code.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class SystemRestoreResponse : DefaultResponse
    {
        public SystemRestoreResult Result { get; set; }
        public int ErrorCode { get; set; }
    }
}
