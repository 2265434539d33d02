using Dalrotia.Acp.Messages.JsonApi;
using ServiceStack.Text;

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    /// <summary>
    /// Helpers for reading attributes of ACP JSON resources.
    /// </summary>
    internal static class JsonResourceExtension
    {
        /// <summary>
        /// Get an attribute value of a resource or the default value, if the attribute is missing.
        /// </summary>
        public static string GetValue(this Resource<JsonObject> resource, string key, string defaultValue)
        {
            // A key that is present with a null value returns null, not the default. Attributes
            // must be non-null.
            if (!resource.Attributes.ContainsKey(key))
            {
                return defaultValue;
            }

            return resource.Attributes[key];
        }
    }
}
