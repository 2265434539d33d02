/*
 * Lists the shredder safety modes, Basic and Military, as 0 and 1.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    public enum SafetyMode
    {
        Basic = 0,
        Military = 1
    };
}
