/*
 * Contract that starts shredding, cancels it and reads the ShredderResponse status.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IFileShredderServiceBase
    {
        DefaultResponse Shred(FileShredderArgs args);

        DefaultResponse Cancel();

        ShredderResponse GetStatus();
    }
}
