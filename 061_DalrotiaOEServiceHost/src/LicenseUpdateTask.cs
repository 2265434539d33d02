/*
 * Holds one license update. It carries the incoming message, the user session it targets,
 * caller-supplied data that is passed through untouched, and a status that starts as Pending and
 * can be changed by whoever runs the task.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class LicenseUpdateTask
    {
        #region constructor
        public LicenseUpdateTask(LicenseUpdateMessage licenseLicenseUpdateMessage, Session session, object userDefinedData)
        {
            LicenseUpdateMessage = licenseLicenseUpdateMessage;
            Session = session;
            UserDefinedData = userDefinedData;
            Status = LicenseUpdateState.Pending;
        }
        #endregion

        #region properties
        public LicenseUpdateMessage LicenseUpdateMessage { get; private set; }
        public Session Session { get; private set; }
        public LicenseUpdateState Status { get; set; }
        public object UserDefinedData { get; private set; }

        #endregion
    }
}
