/*
 * Three named options, valued 0 to 2, for handling null or whitespace when measuring a length.
 */
using Dalrotia.Optimizer.Infrastructure.Common;

namespace Dalrotia.Optimizer.Infrastructure.Common
{
    public enum GetLengthArgs
    {
        ThrowOnNull            = 0,
        ZeroOnNull             = 1,
        ZeroOnWhitespace       = 2
    }
}
