// The interface AvEventReader implements (first commit lacks it).
using System.Collections.Generic;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.AvConnector
{
    /// <summary>
    /// Event lists come back as ServiceEvent lists, the two status queries each return a single
    /// WinAvEvent, and the scan query returns its own result type.
    /// </summary>
    public interface IAvEventReader
    {
        List<ServiceEvent> GetFilteredEvents();
        List<ServiceEvent> GetNewerFilteredEvents(long lastId);
        AvLastScanResultData GetLastScanResult();
        WinAvEvent GetLastStatusRelevantEvent();
        WinAvEvent GetLastAppStatusRelevantEvent();
    }
}
