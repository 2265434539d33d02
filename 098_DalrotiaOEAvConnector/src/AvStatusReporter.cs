/*
 * Assembles a status snapshot of an installed antivirus product by querying its native plugin
 * interfaces, all created from one install path, plus the last scan event read through
 * AvEventReader. Each module wrapper is created on first use by its Get method and then reused,
 * and the product id is cached the same way. GetStatus combines version info, module states,
 * license data, product id, last update time and configuration into one AvStatusData. SetStatus
 * can push a warning or error state back to the guard module. Dispose releases each module wrapper
 * that was created.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Dalrotia.OE.AvConnector.Extensions;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using static Dalrotia.OE.WinCore.DiContainer;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface.ComHelpers;

namespace Dalrotia.OE.AvConnector
{
    [Export(typeof(IAvStatusReporter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AvStatusReporter : IAvStatusReporter, IDisposable
    {
        /// <summary>
        /// Install path passed to every native factory call.
        /// </summary>
        private readonly string path;

        /// <summary>
        /// Filled by the first GetProductId call and reused after that.
        /// </summary>
        private ushort? productId;

        private CppInterface<IGuard> guard;
        private CppInterface<IWebGuard> webGuard;
        private CppInterface<IFirewall> firewallModule;
        private CppInterface<IMailGuard> mailguardModule;
        private CppInterface<IGeneralPlugin> generalModule;
        private CppInterface<ILicensePlugin> licenseModule;
        private CppInterface<IUpdatePlugin> updatePlugin;

        private AvEventReader databaseReader;

        private bool disposed;

        public AvStatusReporter(string path)
        {
            this.path = path;

            // The general module is created eagerly here, and the other modules wait until their
            // first use.
            this.GetGeneralModule();
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static AVGeneralInfo GetGeneralInfo(IGeneralPlugin generalPlugin)
        {
            // The plugin returns a pointer to native memory, which is copied into a
            // PluginGeneralVersionData. The date and both versions are then converted to managed
            // values.
            var generalVersion = (PluginGeneralVersionData)Marshal.PtrToStructure(generalPlugin.GetGeneralInfo(), typeof(PluginGeneralVersionData));
            return new AVGeneralInfo(ToDate(generalVersion.Vdf.Date), ToString(generalVersion.Vdf.Version), ToString(generalVersion.Product.Version));
        }

        public ServiceStatus<AvStatusData> GetStatus()
        {
            var avGeneralInfo = this.GetGeneralInfo();
            if (avGeneralInfo == null)
            {
                return null;
            }

            var lastScanResult = this.GetLastScanResult();

            // Module states are read in this order: guard, web guard, firewall, mail guard, then
            // the systray status cast to SystrayStatus.
            var services = new AvServicesStatusData(
                this.GetGuard().Object.GetStatus(),
                this.GetWebGuard().Object.GetStatus(),
                this.GetFirewallModule().Object.GetStatus(),
                this.GetMailguardModule().Object.GetStatus(),
                (SystrayStatus)this.GetGeneralModule().Object.GetSystrayStatus());

            // One license module wrapper serves the type, number and expiration queries.
            var avStatusData = new AvGeneralInfoData(
                avGeneralInfo,
                this.GetLicenseModule().Object.GetLicenseType(),
                this.GetProductId(),
                this.GetLicenseModule().Object.GetLicenseNumber(),
                this.GetLicenseModule().Object.GetLicenseExpirationDate(),
                this.GetLastUpdateDate());

            // Password protection comes from AvConfiguration, not from a plugin.
            var configData = new AvConfigData(AvConfiguration.IsGuardPasswordProtected());
            return ServiceStatus.Create<AvStatusData>(new AvStatusData(lastScanResult, services, avStatusData, configData));
        }

        public void SetStatus(AvServicesStatusData data)
        {
            if (data == null)
            {
                return;
            }

            // Only ActiveWithWarning and ActiveWithError are forwarded to the guard, and any other
            // value is ignored.
            if ((AvModuleStatus)data.GuardStatus == AvModuleStatus.ActiveWithWarning
                || (AvModuleStatus)data.GuardStatus == AvModuleStatus.ActiveWithError)
            {
                this.GetGuard().Object.SetStatus((AvModuleStatus)data.GuardStatus);
            }
        }

        private static string ToString(PluginGeneralVersion ver)
        {
            return string.Format("{0}.{1}.{2}.{3}", ver.Maj, ver.Min, ver.Rev, ver.Bld);
        }

        private static DateTime ToDate(PluginGeneralDate vdfDate)
        {
            try
            {
                // An impossible component such as month 0 or day 31 in April makes the DateTime
                // constructor throw, and DateTime.MinValue is returned instead.
                return new DateTime((int)vdfDate.Year, (int)vdfDate.Month, (int)vdfDate.Day, (int)vdfDate.Hour, (int)vdfDate.Min, (int)vdfDate.Sec);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            return DateTime.MinValue;
        }

        private AVGeneralInfo GetGeneralInfo()
        {
            return GetGeneralInfo(this.GetGeneralModule().Object);
        }

        public ushort GetProductId()
        {
            if (!this.productId.HasValue)
            {
                this.productId = this.GetGeneralModule().Object.GetProductId();
            }

            return this.productId.Value;
        }

        private AvLastScanResultData GetLastScanResult()
        {
            return this.GetAvEventReader().GetLastScanResult();
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private DateTime? GetLastUpdateDate()
        {
            var dataPtr = this.GetUpdatePlugin().Object.GetUpdateData();
            // A zero pointer means the plugin has no update data, so the result is null.
            if (dataPtr == IntPtr.Zero)
            {
                return null;
            }

            var data = (PluginUpdateData)Marshal.PtrToStructure(dataPtr, typeof(PluginUpdateData));
            // An all-zero FILETIME means no update has been recorded, and it is reported as null
            // rather than as the FILETIME epoch.
            if (data.LastUpdate.dwHighDateTime == 0 && data.LastUpdate.dwLowDateTime == 0)
            {
                return null;
            }

            return data.LastUpdate.ToDateTimeUtc();
        }

        private CppInterface<IGuard> GetGuard()
        {
            // The ?? assignment creates the wrapper once. A null factory result is stored as null,
            // so the next call tries again.
            return this.guard ?? (this.guard = AvConnectorNativeFactory<IGuard>.CreateInstance(this.path));
        }

        private CppInterface<IWebGuard> GetWebGuard()
        {
            return this.webGuard ?? (this.webGuard = AvConnectorNativeFactory<IWebGuard>.CreateInstance(this.path));
        }

        private CppInterface<IFirewall> GetFirewallModule()
        {
            return this.firewallModule ?? (this.firewallModule = AvConnectorNativeFactory<IFirewall>.CreateInstance(this.path));
        }

        private CppInterface<IMailGuard> GetMailguardModule()
        {
            return this.mailguardModule ?? (this.mailguardModule = AvConnectorNativeFactory<IMailGuard>.CreateInstance(this.path));
        }

        private CppInterface<IGeneralPlugin> GetGeneralModule()
        {
            return this.generalModule ?? (this.generalModule = AvConnectorNativeFactory<IGeneralPlugin>.CreateInstance(this.path));
        }

        private CppInterface<ILicensePlugin> GetLicenseModule()
        {
            return this.licenseModule ?? (this.licenseModule = AvConnectorNativeFactory<ILicensePlugin>.CreateInstance(this.path));
        }

        private CppInterface<IUpdatePlugin> GetUpdatePlugin()
        {
            return this.updatePlugin ?? (this.updatePlugin = AvConnectorNativeFactory<IUpdatePlugin>.CreateInstance(this.path));
        }

        private AvEventReader GetAvEventReader()
        {
            // The broker is taken from the composition container only when scan data is first
            // needed.
            return this.databaseReader ?? (this.databaseReader = new AvEventReader(CompositionContainer.GetExportedValue<Dalrotia.Acp.IAcpMessageBroker>()));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Modules that were never created are null and skipped, and the general module
                    // is disposed last.
                    this.DisposeModule(this.firewallModule);
                    this.DisposeModule(this.mailguardModule);
                    this.DisposeModule(this.guard);
                    this.DisposeModule(this.webGuard);
                    this.DisposeModule(this.licenseModule);
                    this.DisposeModule(this.updatePlugin);
                    this.DisposeModule(this.generalModule);
                }

                this.disposed = true;
            }
        }

        private void DisposeModule(IDisposable module)
        {
            if (module != null)
            {
                module.Dispose();
            }
        }
    }
}
