/*
 * Defines a serializable reply that carries a count of changed items beside the result code
 * inherited from DefaultResponse.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootProtectResponse : DefaultResponse
    {
        public UInt32 ChangedItemsCount { get; set; }
        public BootProtectResponse() : base() { }
    }
}
