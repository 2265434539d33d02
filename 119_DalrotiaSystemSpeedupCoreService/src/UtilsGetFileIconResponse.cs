/*
 * Serializable response carrying a file icon's bitmap as raw bytes.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UtilsGetFileIconResponse : DefaultResponse
    {
        public byte[] BitmapData { get; set; }
    }
}
