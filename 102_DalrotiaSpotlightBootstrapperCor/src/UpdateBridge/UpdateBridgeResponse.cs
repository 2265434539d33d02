/*
 * Data contract for the update service's reply, which holds either a result describing a
 * downloadable file or an error with a required message and code.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge;

[DataContract]
public class UpdateBridgeResponse
{
    [DataContract]
    public class UpdateBridgeResult
    {
        [DataMember(Name = "server")] public string? Server { get; set; }

        [DataMember(Name = "filename")] public string? Filename { get; set; }

        /// <summary>
        /// UpdateInfoFactory uses this list only when Filename is null or empty, and then takes its
        /// first entry.
        /// </summary>
        [DataMember(Name = "filenames")] public string[]? Filenames { get; set; }

        [DataMember(Name = "componentId")] public string? ComponentId { get; set; }

        [DataMember(Name = "downloadUrl")] public Uri? DownloadUrl { get; set; }

        [DataMember(Name = "version")] public string? Version { get; set; }
    }

    [DataContract]
    public class UpdateBridgeError
    {
        [DataMember(Name = "message", IsRequired = true)]
        public string? Message { get; set; }

        [DataMember(Name = "code", IsRequired = true)]
        public int Code { get; set; }
    }

    [DataMember(Name = "result")] public UpdateBridgeResult? Result { get; set; }

    /// <summary>
    /// A present error takes precedence: UpdateInfoFactory returns an empty UpdateInfo even when
    /// Result is also set.
    /// </summary>
    [DataMember(Name = "error")] public UpdateBridgeError? Error { get; set; }
}
