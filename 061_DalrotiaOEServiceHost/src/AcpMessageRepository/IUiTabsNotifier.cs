/*
 * Contract for sending the UI tabs for the user identified by a SID.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IUiTabsNotifier
    {
        void SendTabs(string userSid);
    }
}
