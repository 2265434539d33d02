/*
 * Creates a restore point in two calls, StartCreate with a name and then FinishCreate. It also
 * lists restore points and restores or removes one by sequence number.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ISystemRestoreBackend
    {
        int StartCreate(string name);
        int FinishCreate();
        List<SystemRestorePoint> GetRestorePoints();
        bool Restore(int sequenceNumber);
        bool Remove(int sequenceNumber);
    }
}
