using System;
using Newtonsoft.Json.Linq;

namespace Dalrotia.VpnService
{
    public sealed partial class OeStatusReporter
    {
        /// <summary>A report value as JSON: versions as text, everything else as its JSON value.</summary>
        private static JToken _convToken<T>(T value) =>
            value == null ? JValue.CreateNull() : value is Version ? new JValue(value.ToString()) : JToken.FromObject(value);
    }
}
