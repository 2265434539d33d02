using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once UnusedMember.Global
    public class DefaultResponse : Message
    {
        /// <summary>
        /// Defaults to Error, the first enum member, when never set.
        /// </summary>
        public EResponse Response { get; set; }
    }
}
