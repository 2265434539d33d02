using System.ComponentModel.Composition;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Service;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Sends the renewal notice.
    /// </summary>
    public interface IRenewalNotifier
    {
        void SendRenewal();
    }
}
