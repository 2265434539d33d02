/*
 * Names three ways to treat null or whitespace input: throw or zero.
 */
namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public enum GetLengthArgs
    {
        ThrowOnNull = 0,
        ZeroOnNull = 1,
        ZeroOnWhitespace = 2
    }
}
