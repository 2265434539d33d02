/*
 * Serializable response extending DefaultResponse with a list of disk strings, null until
 * assigned.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface.Response
{
    [Serializable]
    public class PartitionShredderDisksResponse : DefaultResponse
    {
        public List<string> Disks { get; set; }
    }
}
