/*
 * Starts creating a named restore point and finishes it, returning ints.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ISystemRestoreBackend
    {
        int                 StartCreate( string name );
        int                 FinishCreate();
    }
}
