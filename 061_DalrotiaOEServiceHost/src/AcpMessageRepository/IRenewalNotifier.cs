/*
 * Declares a notifier with a single operation that sends a renewal.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IRenewalNotifier
    {
        void SendRenewal();
    }
}
