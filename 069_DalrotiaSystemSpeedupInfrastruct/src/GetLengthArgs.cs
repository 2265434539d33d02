/*
 * Three options, numbered 0 to 2, that choose how null or whitespace input is handled.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public enum GetLengthArgs
    {
        ThrowOnNull = 0,
        ZeroOnNull = 1,
        ZeroOnWhitespace = 2
    }
}
