/*
 * Defines a one-member enum whose only value is License.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public enum CopyDataType
    {
        License
    }
}
