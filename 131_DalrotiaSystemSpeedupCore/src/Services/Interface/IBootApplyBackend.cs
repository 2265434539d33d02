/*
 * Changes one startup item's state and reports success; its session id can only be set.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootApplyBackend
    {
        int SessionId { set; }

        bool ChangeStartupState(IStartupItemBase startupItem);
    }
}
