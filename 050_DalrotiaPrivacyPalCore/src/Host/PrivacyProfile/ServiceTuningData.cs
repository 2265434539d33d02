/*
 * Applies Windows service rules, whose values are ServiceStartMode names such as Automatic or
 * Disabled. Turning a rule on, off or back to its Manual-level value sets the service's start
 * mode. It then starts the service for Automatic or stops it for Disabled. Setting the mode tries
 * IServicesBackend first unless the service has a shadow copy key. If that step is skipped or
 * fails, the Start value under the Services registry key is written instead.
 */
using System.IO;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
    public class ServiceTuningData : TuningData
    {
        private const string RegistryKeyServices = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services";
        private readonly IServicesBackend _servicesBackend;
        private readonly IRegistryBackend _registryBackend;

        public ServiceTuningData(IUnityContainer container) : base(container)
        {
            RuleType = TuningRuleType.Service;
            _servicesBackend = container.Resolve<IServicesBackend>();
            _registryBackend = container.Resolve<IRegistryBackend>();
        }

        /// <summary>
        /// Other modes, such as Manual, only change the start mode. The return value reflects only
        /// the mode change, not the result of starting or stopping.
        /// </summary>
        private bool ChangeService(string serviceName, ServiceStartMode newMode)
        {
            if (!SetServiceStartMode(serviceName, newMode))
            {
                return false;
            }
            switch (newMode)
            {
                case ServiceStartMode.Automatic:
                    _servicesBackend.StartService(serviceName);
                    break;
                case ServiceStartMode.Disabled:
                    _servicesBackend.StopService(serviceName);
                    break;
            }
            return true;
        }

        private bool SetServiceStartMode(string serviceName, ServiceStartMode startMode)
        {
            if (!IsShadowCopyProtected(serviceName))
            {
                if (_servicesBackend.SetServiceStartMode(serviceName, startMode))
                {
                    return true;
                }
            }
			else
            {
                Log.Info(LogModule.CoreGeneral, string.Format("Service {0} is shadow copy protected, suffix = {1}", serviceName, _servicesBackend.ShadowSuffix), false);
			}
			// The numbers of ServiceStartMode match the Windows Start values, e.g. Disabled is 4,
			// so the enum is written directly as a DWORD.
			var regKey = Path.Combine(RegistryKeyServices, serviceName);
            var res = _registryBackend.SetValue(regKey, "Start", (int)startMode, RegistryValueKind.DWord, true);
            // The shadow key is the service key name with ShadowSuffix appended. It is written
            // only if it exists, and both writes must succeed for a true result.
            regKey += _servicesBackend.ShadowSuffix;
            if (_registryBackend.KeyExists("", regKey, true))
            {
                res = res && _registryBackend.SetValue(regKey, "Start", (int)startMode, RegistryValueKind.DWord, true);
            }
            return res;
        }

        /// <summary>
        /// A service counts as protected when a suffix is set and a key named after the service
        /// plus that suffix exists under Services.
        /// </summary>
        private bool IsShadowCopyProtected(string serviceName)
        {
            if (string.IsNullOrEmpty(_servicesBackend.ShadowSuffix))
            {
                return false;
            }
            var path = Path.Combine(RegistryKeyServices, serviceName + _servicesBackend.ShadowSuffix);
            return _registryBackend.KeyExists("", path, true);
        }

        protected override bool TurnOnRule(TuningRule rule)
        {
            return ChangeService(rule.Name, (ServiceStartMode)Deserialize(rule.OnValue));
        }

        protected override bool TurnOffRule(TuningRule rule)
        {
            return ChangeService(rule.Name, (ServiceStartMode)Deserialize(rule.OffValue));
        }

        protected override bool ResetToInitialRule(TuningRule rule)
        {
            return ChangeService(rule.Name, (ServiceStartMode)Deserialize(rule.ValueInLevel[Contracts.PrivacyLevel.Manual]));
        }

        /// <summary>
        /// A start mode that cannot be read is reported as Disabled.
        /// </summary>
        public override string GetCurrentValue(TuningRule rule)
        {
            ServiceStartMode res;
            if (!_servicesBackend.GetServiceStartMode(rule.Name, out res))
            {
                return Serialize(ServiceStartMode.Disabled);

            }
            return Serialize(res);
        }

        /// <summary>
        /// Uses the enum's ToString, e.g. ServiceStartMode.Manual becomes Manual.
        /// </summary>
        public override string Serialize(object val, object param = null)
        {
            return val.ToString();
        }

        public override object Deserialize(string val, object param = null)
        {
            return TuningDefinitionsHelper.DeserializeServiceStartMode(val);
        }
    }
}
