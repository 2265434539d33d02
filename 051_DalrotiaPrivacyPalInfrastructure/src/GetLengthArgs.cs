/*
 * Three options valued 0 to 2; ThrowOnNull, being 0, is the enum's default value.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public enum GetLengthArgs {
        ThrowOnNull = 0,
        ZeroOnNull = 1,
        ZeroOnWhitespace = 2
    }
}
