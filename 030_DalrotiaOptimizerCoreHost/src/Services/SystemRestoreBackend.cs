/*
 * Wraps the native restore-point calls: StartCreate begins a named restore point and FinishCreate
 * completes it, and each passes the native integer result through unchanged.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class SystemRestoreBackend : ISystemRestoreBackend
    {
        public int StartCreate(string name)
        {
            return ApiRestorePoint.RestorePointV1CreateStart(name);
        }

        public int FinishCreate()
        {
            return ApiRestorePoint.RestorePointV1CreateFinish();
        }
    }
}
