/*
 * Data contract for a request to the update service: a method name, an API version and a parameter
 * object, all marked required. The KnownType attributes let either derived parameter type be
 * serialized through the CommandParams property.
 */
using System.Runtime.Serialization;
using Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge;

/// <summary>
///     Call into the UpdateBridge dynamic update service.
/// </summary>
[DataContract]
[KnownType(typeof(CommandParams))]
[KnownType(typeof(SpotlightCommandParams))]
[KnownType(typeof(BootstrapperCommandParams))]
public class UpdateBridgeCommand
{
    [DataMember(Name = "method", IsRequired = true)]
    public string? Method { get; set; }

    [DataMember(Name = "ApiVersion", IsRequired = true)]
    public int ApiVersion { get; set; }

    [DataMember(Name = "params", IsRequired = true)]
    public CommandParams? CommandParams { get; set; }
}
