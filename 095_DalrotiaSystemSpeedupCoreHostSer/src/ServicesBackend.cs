/*
 * Controls Windows services. Start, stop and status use ServiceController. Start type and delayed
 * auto-start go through Service Control Manager handles from the SCManager interop wrapper: the
 * method opens the manager, then the service, and closes both afterwards. Each working method
 * catches exceptions, logs them and reports failure as false or an empty list. InstallService and
 * UninstallService throw instead. GetServices maps entries whose names end in ShadowSuffix back to
 * the service named without that suffix.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ServicesBackend : IServicesBackend
    {
        public bool StartService(string serviceName)
        {
            try
            {
                var sc = new ServiceController(serviceName);
                // Only a Stopped or Paused service is started. Running and pending states return
                // false without logging. For a service that does not exist, reading Status throws,
                // and the catch handles it.
                if (sc.Status != ServiceControllerStatus.Stopped &&
                    sc.Status != ServiceControllerStatus.Paused)
                {
                    return false;
                }

                // Start only sends the request and does not wait for Running, so true means the
                // request was accepted.
                sc.Start();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer, string.Format("Can't start service {0}, error = {1}", serviceName, ex.Message));
                return false;
            }
        }

        public bool StopService(string serviceName)
        {
            try
            {
                var sc = new ServiceController(serviceName);
                // Only a Running or Paused service is stopped. Stopped and pending states return
                // false.
                if (sc.Status != ServiceControllerStatus.Running &&
                    sc.Status != ServiceControllerStatus.Paused)
                {
                    return false;
                }

                sc.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer,
                    string.Format("Can't stop service {0}, error = {1}", serviceName, ex.Message));
                return false;
            }
        }

        public bool GetServiceStatus(string serviceName, out ServiceControllerStatus serviceStatus)
        {
            // The out value defaults to Stopped so it is assigned even on failure. Only the return
            // value tells the caller whether it is real.
            serviceStatus = ServiceControllerStatus.Stopped;

            try
            {
                var sc = new ServiceController(serviceName);
                serviceStatus = sc.Status;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer,
                    string.Format("Can't get status of service {0}, error = {1}", serviceName, ex.Message));
                return false;
            }
        }

        public bool SetServiceStartMode(string serviceName, ServiceStartMode startMode)
        {
            try
            {
                // Null machine and database names open the active database on the local machine.
                var hSCM = SCManager.OpenSCManager(null, null, SCManager.SC_MANAGER_CONNECT);

                if (hSCM == IntPtr.Zero)
                {
                    throw new Exception("Failed to obtain a handle to the service control manager database.");
                }

                var hService = SCManager.OpenService(hSCM, serviceName,
                    SCManager.SERVICE_QUERY_CONFIG | SCManager.SERVICE_CHANGE_CONFIG);

                if (hService == IntPtr.Zero)
                {
                    // The manager handle is closed here because the catch below closes no handles.
                    SCManager.CloseServiceHandle(hSCM);
                    throw new Exception(string.Format("Failed to obtain a handle to service \"{0}\".", serviceName));
                }

                // SERVICE_NO_CHANGE for service type and error control, and null for path, group,
                // tag, dependencies, account, password and display name, leave those settings as
                // they are, so only the start type changes.
                var SERVICE_NO_CHANGE = SCManager.SERVICE_NO_CHANGE;
                var errorCode = 0;

                // The (uint) cast works because ServiceStartMode values match the Win32 start type
                // codes, for example Automatic = 2, Manual = 3, Disabled = 4.
                var ret = SCManager.ChangeServiceConfig(
                    hService,
                    SERVICE_NO_CHANGE,
                    (uint) startMode,
                    SERVICE_NO_CHANGE,
                    null, null, IntPtr.Zero, null, null, null, null);

                if (!ret)
                {
                    // The error is read right after the failed call, before CloseServiceHandle can
                    // overwrite the thread's last error.
                    errorCode = Marshal.GetLastWin32Error();
                }

                SCManager.CloseServiceHandle(hSCM);
                SCManager.CloseServiceHandle(hService);

                if (errorCode == 0)
                {
                    return true;
                }

                // Reached only when ChangeServiceConfig failed; the method then falls through to
                // return false.
                Log.Warning(LogModule.Optimizer,
                    string.Format("Can't set start mode of service {0} via API, ChangeStartMode returned error {1}",
                        serviceName, errorCode));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer,
                    string.Format("Can't set start mode of service {0}, error = {1}", serviceName, ex.Message));
            }

            return false;
        }

        public bool GetServiceStartMode(string serviceName, out ServiceStartMode startMode)
        {
            // Disabled is only the fallback for failure; the boolean result tells whether it was
            // actually read.
            startMode = ServiceStartMode.Disabled;

            try
            {
                var hSCM = SCManager.OpenSCManager(null, null, SCManager.SC_MANAGER_CONNECT);

                if (hSCM == IntPtr.Zero)
                {
                    throw new Exception("Failed to obtain a handle to the service control manager database.");
                }

                var hService = SCManager.OpenService(hSCM, serviceName,
                    SCManager.SERVICE_QUERY_CONFIG | SCManager.SERVICE_CHANGE_CONFIG);

                if (hService == IntPtr.Zero)
                {
                    SCManager.CloseServiceHandle(hSCM);
                    throw new Exception(string.Format("Failed to obtain a handle to service \"{0}\".", serviceName));
                }

                try
                {
                    int bytesNeeded;

                    // This is the two-call pattern. The first call passes no buffer, fails with
                    // ERROR_INSUFFICIENT_BUFFER and returns the required size in bytesNeeded. If
                    // that call were to succeed, no configuration is read and the method returns
                    // false.
                    if (!SCManager.QueryServiceConfig(hService, IntPtr.Zero, 0, out bytesNeeded))
                    {
                        var errorCode = Marshal.GetLastWin32Error();
                        if (SCManager.ERROR_INSUFFICIENT_BUFFER != errorCode)
                        {
                            throw new Exception("error = " + errorCode);
                        }

                        // The buffer is exactly bytesNeeded bytes and is freed in the finally
                        // below, including when the second call fails.
                        var ptr = Marshal.AllocHGlobal(bytesNeeded);

                        try
                        {
                            if (!SCManager.QueryServiceConfig(hService, ptr, bytesNeeded, out bytesNeeded))
                            {
                                throw new Exception("error = " + errorCode);
                            }

                            var QSC = new SCManager.QUERY_SERVICE_CONFIG();
                            // Copies the unmanaged data into the new QSC instance, filling its
                            // fields in place.
                            Marshal.PtrToStructure(ptr, QSC);

                            startMode = (ServiceStartMode) QSC.dwStartType;

                            return true;
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(ptr);
                        }
                    }
                }
                finally
                {
                    // Runs on every path inside the outer try, including the early return true, so
                    // both handles are closed once.
                    SCManager.CloseServiceHandle(hSCM);
                    SCManager.CloseServiceHandle(hService);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer,
                    string.Format("Can't get start mode of service {0}, error = {1}", serviceName, ex.Message));
            }

            return false;
        }

        public bool InstallService(string serviceName, ServiceStartMode startMode)
        {
            // These two operations are not available in this backend. Callers get an exception
            // here, not the false that other methods return.
            throw new NotSupportedException();
        }

        public bool UninstallService(string serviceName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Must be set before GetServices is called. If it is null, EndsWith throws for every
        /// service, each error is logged, and the list comes back empty.
        /// </summary>
        public string ShadowSuffix { get; set; }

        public List<ServiceInfo> GetServices()
        {
            try
            {
                var services = ServiceController.GetServices();

                var serviceInfos = new List<ServiceInfo>();

                foreach (var service in services)
                {
                    try
                    {
                        var originalService = service;
                        var isShadowCopyProtected = false;

                        // The check uses EndsWith, but the cut point comes from the first
                        // case-insensitive IndexOf. With suffix "_s" and name "Svc_s", index = 3
                        // and the original name is "Svc". If the suffix also appears earlier in
                        // the name, the name is cut at that earlier spot.
                        if (service.ServiceName.EndsWith(ShadowSuffix))
                        {
                            var index = service.ServiceName.IndexOf(ShadowSuffix, StringComparison.InvariantCultureIgnoreCase);
                            var originalServiceName = service.ServiceName.Substring(0, index);

                            try
                            {
                                originalService = new ServiceController(originalServiceName);
                                // The flag is set only after the lookup succeeds. If the lookup
                                // throws, the shadow entry itself is listed with
                                // IsShadowCopyProtected false.
                                isShadowCopyProtected = true;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(LogModule.Optimizer, "Resolve by shadow suffix failed: " + e.Message);
                            }
                        }

                        // Name and DisplayName come from the resolved controller. If reading them
                        // fails, only this service is skipped, by the inner catch.
                        serviceInfos.Add(new ServiceInfo
                        {
                            Name = originalService.ServiceName,
                            DisplayName = originalService.DisplayName,
                            IsShadowCopyProtected = isShadowCopyProtected
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(LogModule.Host, ex.Message);
                    }
                }
            

                return serviceInfos;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer, string.Format("Can't get service list, error = {0}", ex.Message));
            }

            // On a listing failure this empty list looks the same as a machine with no services.
            return new List<ServiceInfo>();
        }

        public bool DelayService(string serviceName, bool delayed)
        {
            try
            {
                var hSCM = SCManager.OpenSCManager(null, null,
                    SCManager.SC_MANAGER_CONNECT
                    | SCManager.SC_MANAGER_CREATE_SERVICE
                    | SCManager.SC_MANAGER_ENUMERATE_SERVICE
                    | SCManager.SC_MANAGER_LOCK
                    | SCManager.SC_MANAGER_MODIFY_BOOT_CONFIG
                    | SCManager.SC_MANAGER_QUERY_LOCK_STATUS);

                if (hSCM == IntPtr.Zero)
                {
                    throw new Exception("Failed to obtain a handle to the service control manager database");
                }

                var hService = SCManager.OpenService(hSCM, serviceName, SCManager.SERVICE_CHANGE_CONFIG);

                if (hService == IntPtr.Zero)
                {
                    SCManager.CloseServiceHandle(hSCM);
                    throw new Exception(string.Format("Failed to obtain a handle to service \"{0}\".", serviceName));
                }

                int error;

                try
                {
                    // 1 turns delayed auto-start on and 0 turns it off. Windows applies the delay
                    // only to services whose start type is automatic.
                    var info = new SERVICE_DELAYED_AUTO_START_INFO {DelayedAutostart = delayed ? 1 : 0};
                    // ChangeServiceConfig2 takes a pointer, so the struct is copied to unmanaged
                    // memory. fDeleteOld is false because the fresh block holds no earlier
                    // structure.
                    var pInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                    Marshal.StructureToPtr(info, pInfo, false);

                    var ret = SCManager.ChangeServiceConfig2(
                        hService,
                        SCManager.SERVICE_CONFIG_DELAYED_AUTO_START_INFO,
                        pInfo);

                    // The error is captured before FreeHGlobal and the handle closing run.
                    error = ret ? 0 : Marshal.GetLastWin32Error();

                    Marshal.FreeHGlobal(pInfo);

                    if (ret)
                    {
                        return true;
                    }
                }
                finally
                {
                    // Both handles are closed on success, on failure and on exceptions from the
                    // calls above.
                    SCManager.CloseServiceHandle(hSCM);
                    SCManager.CloseServiceHandle(hService);
                }

                // Only reached when ChangeServiceConfig2 returned false.
                Log.Warning(LogModule.Optimizer,
                    string.Format("Can't change DelayedAutoStart of service {0} via API, ChangeServiceConfig2 returned error {1}",
                        serviceName, error));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer,
                    string.Format("Can't change DelayedAutoStart for servcie {0} via API, error: {1}",
                        serviceName, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Mirrors the Win32 SERVICE_DELAYED_AUTO_START_INFO layout: one 32-bit BOOL field.
        /// </summary>
        private struct SERVICE_DELAYED_AUTO_START_INFO
        {
            public int DelayedAutostart;
        }
    }
}
