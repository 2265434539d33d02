/*
 * Contract exposing an app-state string and accepting status as a JSON token.
 */
using Newtonsoft.Json.Linq;

namespace Dalrotia.VPN.Core.Win
{
    public interface IStatusProvider
    {
        string AppState { get; }
        void SetStatus(JToken about);
    }
}
