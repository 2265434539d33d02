/*
 * Immutable name/value pair attached to tracking output, such as the results of the post-install
 * callbacks.
 */
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public sealed class TrackingProperty
    {
        public TrackingProperty(string name, object value)
        {
            // The name goes through Guard.NotNullOrWhitespace, while the value may be anything,
            // including null.
            Name = Guard.NotNullOrWhitespace(name, nameof(name));
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
