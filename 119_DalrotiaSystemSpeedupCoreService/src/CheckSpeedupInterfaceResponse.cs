/*
 * Response whose only own member is a ComLibraryState value from the Common.Library namespace.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class CheckSpeedupInterfaceResponse : DefaultResponse
    {
        public ComLibraryState State { get; set; }
    }
}
