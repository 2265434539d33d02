/*
 * Returns the open action executor for an open action type.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IOpenExecutorProvider
    {
        IOpenActionExecutor Get(OpenActionType type);
    }
}
