/*
 * Changes one startup item's state and reports success; the session id is write-only here.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IBootApplyBackend
    {
        int                     SessionId { set; }

        bool                    ChangeStartupState( IStartupItemBase startupItem );
    }
}
