/*
 * Shredder contract: start a shred, cancel without arguments, and poll a ShredderResponse status.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IFileShredderServiceBase
    {
        DefaultResponse Shred(FileShredderArgs args);
        DefaultResponse Cancel();
        ShredderResponse GetStatus();
    }
}
