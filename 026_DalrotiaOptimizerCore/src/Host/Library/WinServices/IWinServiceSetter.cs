/*
 * Internal write-only setter for the ParentService that IWinService exposes read-only.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    internal interface IWinServiceSetter
    {
        IWinService ParentService { set; }
    }
}
