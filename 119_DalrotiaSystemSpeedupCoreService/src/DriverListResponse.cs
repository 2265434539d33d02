/*
 * Response returning driver records plus a Ready flag, alongside DefaultResponse fields.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DriverListResponse : DefaultResponse
    {
        public List<DriverItem> Drivers { get; set; }
        public bool Ready { get; set; }
    }
}
