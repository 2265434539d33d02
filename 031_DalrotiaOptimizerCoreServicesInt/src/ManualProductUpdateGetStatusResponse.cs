using System;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Represents the result of a call to GetStatus
    /// </summary>
    [Serializable]
    public class ManualProductUpdateGetStatusResponse: DefaultResponse
    {
        /// <summary>
        /// The combined result of the product updates.
        /// </summary>
        public ManualProductUpdateResult Result { get; set; }
    }

}
