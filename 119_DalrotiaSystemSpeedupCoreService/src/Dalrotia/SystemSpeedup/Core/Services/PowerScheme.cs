/*
 * Holds one power scheme as two public string fields, filled by JSON deserialization.
 */
namespace Dalrotia.SystemSpeedup.Core.Services
{
    public class PowerScheme
    {
        public string Guid;
        public string FriendlyName;
    }
}
