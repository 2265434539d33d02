/*
 * Generic response carrying a statistics payload of any type T.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class MasterServiceStatusResponse<T> : DefaultResponse
    {
        public T Statistics { get; set; }
    }
}
