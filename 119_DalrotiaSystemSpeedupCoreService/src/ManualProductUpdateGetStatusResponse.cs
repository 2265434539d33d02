using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.ProductUpdate;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ManualProductUpdateGetStatusResponse : DefaultResponse
    {
        public ManualProductUpdateResult Result { get; set; }
    }
}
