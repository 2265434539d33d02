/*
 * Forwards product update actions to the manual update host, with one SendRequest per method
 * tagged with the calling method. Check, Download and Install take no arguments and return only a
 * DefaultResponse; GetStatus is the only call that returns a richer status. No order among these
 * calls is enforced here, so sequencing is left to the caller.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using System;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientManualProductUpdateService : ClientBaseService, IManualProductUpdateServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IManualProductUpdateServiceHost);
            }
        }

        public DefaultResponse Check()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Install()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Download()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public ManualProductUpdateGetStatusResponse GetStatus()
        {
            return SendRequest<ManualProductUpdateGetStatusResponse>(MethodBase.GetCurrentMethod());
        }
    }
}
