/*
 * Exposes two events, UpdateStart and UpdateEnd, that carry no data.
 */
using System;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IAvAppStatusProxy
    {
        event EventHandler UpdateStart;
        event EventHandler UpdateEnd;
    }
}
