/*
 * Wraps a status object for serialization together with a checksum; ServiceStatus.Create infers
 * the type argument. CheckSum is recomputed on every read as the CRC32 of the status's JSON, and
 * GetStatus re-parses that same JSON into a JsonObject.
 */
using System;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{

    public static class ServiceStatus
    {
        public static ServiceStatus<T> Create<T>(T status) where T : class
        {
            return new ServiceStatus<T>(status);
        }
    }


    [DataContract]
    public class ServiceStatus<T> : IServiceStatus where T : class
    {
        [DataMember(Name = "status")]
        public T Status { get; set; }

        [DataMember(Name = "checksum")]
        public string CheckSum
        {
            get
            {
                // A null status gives an empty string; otherwise "X" prints uppercase hex without
                // padding, so a CRC of 0x0000ABCD reads ABCD.
                return (Status == null) ? String.Empty : CRC32.Compute(JsonSerializer.SerializeToString(Status)).ToString("X");
            }
        }

        public JsonObject GetStatus()
        {
            return JsonObject.Parse(JsonSerializer.SerializeToString(Status));
        }

        public ServiceStatus(T status)
        {
            this.Status = status;
        }
    }
}
