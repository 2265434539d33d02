/*
 * Reads and changes Windows service state through ServiceController and WMI Win32_Service, logging
 * and absorbing every exception. ChangeServiceStatus sets the start mode with WMI ChangeStartMode,
 * then uses IsServiceRunning to start or stop the service only when needed.
 */
using System;
using System.Management;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public static class DiskOptimizerServices
    {
        private static string EscapeWql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Any status other than Stopped and StopPending counts as running, so StartPending and
        /// Paused return true; an unknown service name throws and gives false.
        /// </summary>
        public static bool IsServiceRunning(string serv)
        {
            try
            {
                var sc = new ServiceController(serv);

                return !sc.Status.Equals(ServiceControllerStatus.Stopped) &&
                       !sc.Status.Equals(ServiceControllerStatus.StopPending);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot check if service is running: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Only the first matching service is handled, and no match gives false. A nonzero
        /// ChangeStartMode code returns false before the running state is touched. Start and Stop
        /// are requested without waiting, so true does not mean the transition has finished.
        /// </summary>
        public static bool ChangeServiceStatus(string serviceName, bool activated)
        {
            try
            {
                var ssq = new ObjectQuery("Select * from Win32_Service where Name = '" + EscapeWql(serviceName) + "'");
                var searcher = new ManagementObjectSearcher(ssq);

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    var wmiParams = queryObj.GetMethodParameters("ChangeStartMode");
                    wmiParams["startmode"] = activated ? "Automatic" : "Disabled";
                    var outParams = queryObj.InvokeMethod("ChangeStartMode", wmiParams, null);
                    if (outParams != null && Convert.ToUInt32(outParams["ReturnValue"]) != 0)
                    {
                        Log.Error(LogModule.Core, "Cannot change service start mode, return code: " + outParams["ReturnValue"]);
                        return false;
                    }

                    var service = new ServiceController(serviceName);

                    if (activated)
                    {
                        if (!IsServiceRunning(serviceName))
                        {
                            service.Start();
                        }
                    }
                    else if (IsServiceRunning(serviceName))
                    {
                        service.Stop();
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot change service status: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True unless the start mode is Disabled; an unknown service or a failing query also gives
        /// true.
        /// </summary>
        public static bool GetServiceStatus(string serviceName)
        {
            try
            {
                var ssq = new ObjectQuery("Select * from Win32_Service where Name = '" + EscapeWql(serviceName) + "'");
                var searcher = new ManagementObjectSearcher(ssq);

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["startmode"].ToString() == "Disabled")
                        return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot get service status: " + ex.Message);
            }

            return true;
        }
    }
}
