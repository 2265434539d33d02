/*
 * Wraps a ManualProductUpdateResult in a DefaultResponse to return update status.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ManualProductUpdateGetStatusResponse : DefaultResponse
    {
        public ManualProductUpdateResult Result { get; set; }
    }
}
