/*
 * Controls Windows services for the host. Starting, stopping and reading status go through
 * ServiceController, while reading or changing the start type and delayed auto-start go through
 * the native service control manager calls wrapped by SCManager. Each native method opens the
 * manager, then the service, and closes both handles before it returns. Errors do not escape:
 * every public method logs and reports failure as false, a default out value or an empty list.
 * GetServices also folds shadow-copy services, recognised by the ShadowSuffix name ending, into
 * entries for the services they shadow.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public partial class ServicesBackend : IServicesBackend
    {
        #region Constants

        /// <summary>
        /// Access rights and control values passed to the service control manager. ServiceNoChange
        /// tells ChangeServiceConfig to keep a setting as it is, and 122 is
        /// ERROR_INSUFFICIENT_BUFFER, the error expected from the size-probing query.
        /// </summary>
        private const uint ScManagerConnect = 0x0001;
        private const uint ScManagerSpecificAccess = 0x003F;
        private const uint ServiceChangeConfig = 0x0002;
        private const uint ServiceQueryAndChangeConfig = 0x0003;
        private const uint ServiceNoChange = 0xFFFFFFFF;
        private const uint ServiceConfigDelayedAutoStartInfo = 3;
        private const int ErrorInsufficientBuffer = 122;

        #endregion

        #region Structs

        /// <summary>
        /// Mirrors the native delayed auto-start info structure, whose single BOOL field is a
        /// 4-byte int: 1 enables delayed start and 0 disables it.
        /// </summary>
        private struct SERVICE_DELAYED_AUTO_START_INFO
        {
            public int DelayedAutostart;
        }

        #endregion

        #region StartService

        /// <summary>
        /// Only a stopped or paused service is started; any other state returns false without
        /// acting. Start sends the request without waiting for the Running state, so true means the
        /// request was issued.
        /// </summary>
        public bool StartService(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.Paused)
                {
                    return false;
                }
                sc.Start();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't start service {0}, error = {1}", serviceName, ex.Message));
                return false;
            }
        }

        #endregion

        #region StopService

        /// <summary>
        /// Mirrors StartService: only a running or paused service is told to stop, and the call
        /// does not wait for the Stopped state.
        /// </summary>
        public bool StopService(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.Paused)
                {
                    return false;
                }
                sc.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't stop service {0}, error = {1}", serviceName, ex.Message));
                return false;
            }
        }

        #endregion

        #region GetServiceStatus

        /// <summary>
        /// serviceStatus is preset to Stopped so the out value is defined when reading fails;
        /// callers must check the return value to tell a real Stopped from a failure.
        /// </summary>
        public bool GetServiceStatus(string serviceName, out ServiceControllerStatus serviceStatus)
        {
            serviceStatus = ServiceControllerStatus.Stopped;
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                serviceStatus = sc.Status;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't get status of service {0}, error = {1}", serviceName, ex.Message));
                return false;
            }
        }

        #endregion

        #region SetServiceStartMode

        /// <summary>
        /// Changes only the start type, since every other ChangeServiceConfig setting is passed as
        /// ServiceNoChange or null. The ServiceStartMode value is cast directly because its numbers
        /// match the native start types (Automatic 2, Manual 3, Disabled 4).
        /// </summary>
        public bool SetServiceStartMode(string serviceName, ServiceStartMode startMode)
        {
            try
            {
                IntPtr scManagerHandle = SCManager.OpenSCManager(null, null, ScManagerConnect);
                if (scManagerHandle == IntPtr.Zero)
                {
                    throw new Exception("Failed to obtain a handle to the service control manager database.");
                }

                IntPtr serviceHandle = SCManager.OpenService(scManagerHandle, serviceName, ServiceQueryAndChangeConfig);
                if (serviceHandle == IntPtr.Zero)
                {
                    SCManager.CloseServiceHandle(scManagerHandle);
                    throw new Exception(string.Format("Failed to obtain a handle to service \"{0}\".", serviceName));
                }

                int errorCode = 0;

                bool rc = SCManager.ChangeServiceConfig(serviceHandle,
                    ServiceNoChange,
                    (uint)startMode,
                    ServiceNoChange,
                    null, null,
                    IntPtr.Zero, null, null, null, null);

                // The last Win32 error is read right after the failed call, before closing the
                // handles could overwrite it; an errorCode of zero means success.
                if (!rc)
                {
                    errorCode = Marshal.GetLastWin32Error();
                }

                SCManager.CloseServiceHandle(scManagerHandle);
                SCManager.CloseServiceHandle(serviceHandle);

                if (errorCode == 0)
                {
                    return true;
                }

                Log.Warning(LogModule.Service, string.Format("Can't set start mode of service {0} via API, ChangeStartMode returned error {1}", serviceName, errorCode));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't set start mode of service {0}, error = {1}", serviceName, ex.Message));
            }

            return false;
        }

        #endregion

        #region GetServiceStartMode

        /// <summary>
        /// startMode falls back to Disabled when the query fails, so only the return value shows
        /// whether it is real.
        /// </summary>
        public bool GetServiceStartMode(string serviceName, out ServiceStartMode startMode)
        {
            startMode = ServiceStartMode.Disabled;
            try
            {
                IntPtr scManagerHandle = SCManager.OpenSCManager(null, null, ScManagerConnect);
                if (scManagerHandle == IntPtr.Zero)
                {
                    throw new Exception("Failed to obtain a handle to the service control manager database.");
                }

                IntPtr serviceHandle = SCManager.OpenService(scManagerHandle, serviceName, ServiceQueryAndChangeConfig);
                if (serviceHandle == IntPtr.Zero)
                {
                    SCManager.CloseServiceHandle(scManagerHandle);
                    throw new Exception(string.Format("Failed to obtain a handle to service \"{0}\".", serviceName));
                }

                try
                {
                    int bytesNeeded;
                    // Queries twice. The first call, with no buffer, is expected to fail with
                    // ERROR_INSUFFICIENT_BUFFER and report the needed size in bytesNeeded, and the
                    // second call then fills a buffer of that size.
                    if (!SCManager.QueryServiceConfig(serviceHandle, IntPtr.Zero, 0, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        if (ErrorInsufficientBuffer != errorCode)
                        {
                            throw new Exception("error = " + errorCode);
                        }

                        // The unmanaged buffer is freed in the inner finally and the handles in
                        // the outer one, both on success and on exception.
                        IntPtr bufferHandle = Marshal.AllocHGlobal(bytesNeeded);
                        try
                        {
                            if (!SCManager.QueryServiceConfig(serviceHandle, bufferHandle, bytesNeeded, out bytesNeeded))
                            {
                                throw new Exception("error = " + errorCode);
                            }
                            SCManager.QUERY_SERVICE_CONFIG tConfig = new SCManager.QUERY_SERVICE_CONFIG();
                            // This PtrToStructure overload fills an existing object, so
                            // QUERY_SERVICE_CONFIG must be a class; dwStartType holds the native
                            // start type, which maps straight onto ServiceStartMode.
                            Marshal.PtrToStructure(bufferHandle, tConfig);
                            startMode = (ServiceStartMode)tConfig.dwStartType;
                            return true;
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(bufferHandle);
                        }
                    }
                }
                finally
                {
                    SCManager.CloseServiceHandle(scManagerHandle);
                    SCManager.CloseServiceHandle(serviceHandle);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't get start mode of service {0}, error = {1}", serviceName, ex.Message));
            }
            return false;
        }

        #endregion

        #region ShadowSuffix

        /// <summary>
        /// The name ending that marks a shadow-copy service; GetServices depends on it being set
        /// before it runs.
        /// </summary>
        public string ShadowSuffix
        {
            get;
            set;
        }

        #endregion

        #region GetServices
        /// <summary>
        /// Lists every installed service as a ServiceInfo. Each entry is handled in its own try, so
        /// a service whose names cannot be read is logged and left out instead of ending the whole
        /// list.
        /// </summary>
        public List<ServiceInfo> GetServices()
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                List<ServiceInfo> list = new List<ServiceInfo>();
                foreach (ServiceController sc in services)
                {
                    try
                    {
                        ServiceController target = sc;
                        bool shadowProtection = false;
                        // Example: with suffix "_shadow", "Alpha_shadow" is cut to "Alpha" and
                        // reported under that service's name and display name with
                        // IsShadowCopyProtected true. EndsWith is case-sensitive, while IndexOf
                        // ignores case and finds the first match, so the cut falls at the suffix's
                        // first occurrence.
                        if (sc.ServiceName.EndsWith(ShadowSuffix))
                        {
                            int idx = sc.ServiceName.IndexOf(ShadowSuffix, StringComparison.InvariantCultureIgnoreCase);
                            string originalName = sc.ServiceName.Substring(0, idx);
                            try
                            {
                                ServiceController origController = new ServiceController(originalName);
                                target = origController;
                                shadowProtection = true;
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(LogModule.Service, "Resolve by shadow suffix failed: " + ex.Message);
                            }
                        }

                        list.Add(new ServiceInfo { Name = target.ServiceName, DisplayName = target.DisplayName, IsShadowCopyProtected = shadowProtection });
                    }
                    catch (Exception osce)
                    {
                        Log.Warning(LogModule.Database, osce.Message);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't get service list, error = {0}", ex.Message));
                return new List<ServiceInfo>(0);
            }
        }
        #endregion

        #region DelayService

        /// <summary>
        /// Sets or clears the delayed auto-start flag through ChangeServiceConfig2 at info level 3,
        /// opening the service with only the change-config right that call needs.
        /// </summary>
        public bool DelayService(string serviceName, bool delayed)
        {
            try
            {
                IntPtr scManagerHandle = SCManager.OpenSCManager(null, null, ScManagerSpecificAccess);
                if (scManagerHandle == IntPtr.Zero)
                {
                    throw new Exception("Failed to obtain a handle to the service control manager database");
                }

                IntPtr serviceHandle = SCManager.OpenService(scManagerHandle, serviceName, ServiceChangeConfig);
                if (serviceHandle == IntPtr.Zero)
                {
                    SCManager.CloseServiceHandle(scManagerHandle);
                    throw new Exception(string.Format("Failed to obtain a handle to service \"{0}\".", serviceName));
                }

                int errorCode;
                try
                {
                    SERVICE_DELAYED_AUTO_START_INFO ssdai = new SERVICE_DELAYED_AUTO_START_INFO { DelayedAutostart = delayed ? 1 : 0 };

                    // The struct is copied into unmanaged memory because the native call takes a
                    // pointer to it.
                    IntPtr lpInfo = Marshal.AllocHGlobal(Marshal.SizeOf(ssdai));
                    Marshal.StructureToPtr(ssdai, lpInfo, false);

                    bool rc = SCManager.ChangeServiceConfig2(
                        serviceHandle,
                        ServiceConfigDelayedAutoStartInfo,
                        lpInfo);

                    // The error is captured before FreeHGlobal runs, so the logged code belongs to
                    // ChangeServiceConfig2.
                    errorCode = rc ? 0 : Marshal.GetLastWin32Error();
                    Marshal.FreeHGlobal(lpInfo);

                    if (rc)
                    {
                        return true;
                    }
                }
                finally
                {
                    SCManager.CloseServiceHandle(scManagerHandle);
                    SCManager.CloseServiceHandle(serviceHandle);
                }
                // Reached only when the native call returned false; the finally block has already
                // closed both handles.
                Log.Warning(LogModule.Service, string.Format("Can't change DelayedAutoStart of service {0} via API, ChangeServiceConfig2 returned error {1}", serviceName, errorCode));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Can't change DelayedAutoStart for servcie {0} via API, error: {1}", serviceName, ex.Message));
            }
            return false;
        }

        #endregion
    }
}
