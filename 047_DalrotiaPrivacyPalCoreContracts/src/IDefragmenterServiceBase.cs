/*
 * Defragmenter contract with one call, taking the drive as a char in TrimDefragmenterArgs.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IDefragmenterServiceBase
    {
        DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args);
    }
}
