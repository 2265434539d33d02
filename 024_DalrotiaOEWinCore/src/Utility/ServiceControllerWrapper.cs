/*
 * Exposes ServiceController through IServiceController for MEF composition and adds a lookup of an
 * installed service by name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    [DesignerCategory("Code")]
    [Export(typeof(Dalrotia.OE.WinCore.Interface.IServiceController))]
    public sealed class ServiceControllerWrapper : ServiceController, IServiceController
    {
        public ServiceController GetServiceController(string serviceName)
        {
            try
            {
                // The name comparison is case-sensitive; no match, or any exception while listing
                // services, gives null.
                return GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
