/*
 * Response returning application records plus a Ready flag, alongside the shared DefaultResponse
 * fields.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ApplicationsListResponse : DefaultResponse
    {
        public List<ApplicationItem> Applications { get; set; }
        public bool Ready { get; set; }
    }
}
