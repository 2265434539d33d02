using Newtonsoft.Json.Linq;

namespace Dalrotia.VPN.Core.Win
{
    /// <summary>A record of the OE API, sent as its JSON object.</summary>
    public interface IResource
    {
        long Id { get; }
        JObject JsonObject { get; }
    }
}
