/*
 * Data contract that adds no members, so it serializes only the base parameters.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge
{
    [DataContract]
    public class BootstrapperCommandParams : CommandParams
    {
        public BootstrapperCommandParams() {}
    }
}
