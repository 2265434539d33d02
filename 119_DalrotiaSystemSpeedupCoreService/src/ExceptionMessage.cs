/*
 * Message carrying an exception's text as a string, without the Serializable attribute.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class ExceptionMessage : Message
    {
        public String ExceptionString { get; set; }
    }
}
