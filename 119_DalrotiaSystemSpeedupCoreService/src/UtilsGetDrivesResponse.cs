/*
 * Serializable drive listing: each item holds a drive's type, name, label and flags, and the
 * response, extending DefaultResponse, carries a list of items that is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UtilsGetDrivesResponseItem
    {
        public UtilsGetDrivesType Type { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public UtilsGetDrivesFlags Flags { get; set; }
    }

    [Serializable]
    public class UtilsGetDrivesResponse : DefaultResponse
    {
        public List<UtilsGetDrivesResponseItem> Drives { get; set; }
    }
}
