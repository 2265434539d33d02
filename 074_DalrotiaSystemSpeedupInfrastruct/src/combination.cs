/*
 * Defines a two-member enum; by declaration order AND is 0 and OR is 1.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    public enum combination
    {
        AND,
        OR
    }
}
