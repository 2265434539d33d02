// The boot optimizer's rule and apply backends (IBootScanRulesBackend, IBootApplyBackend), implemented nowhere in
// SystemSpeedup; written from their callers (HostBootScanService, HostBootApplyService) and the rule file format of the
// earlier version (Optimizer's BootScanRulesBackend): "Active(Y/N);Startup|Service;Name;System(Y/N/empty);State;".
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class BootScanRulesBackend : IBootScanRulesBackend
    {
        private List<string[]> _rules; // null while unloaded: every item is taken as scanned

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>Reads the rules of the definition file through the definition loader, when one is registered; a
        /// loader failure leaves no rules (as the earlier version's Load).</summary>
        public bool Load(int sessionId)
        {
            _rules = new List<string[]>();
            var definition = "";
            try
            {
                if (!Container.IsRegistered<IDefinitionFileLoaderBackend>() ||
                    !Container.Resolve<IDefinitionFileLoaderBackend>().Load(ref definition, "sdf\\bootoptimizer.sdf", "") || string.IsNullOrWhiteSpace(definition))
                    return false;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.BootOptimizer, "Unable to load scan rules: " + ex.Message);
                return false;
            }
            _rules = definition.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(line => line.Split(';'))
                .Where(f => f.Length >= 6 && f[0].Equals("Y", StringComparison.OrdinalIgnoreCase) && !f[4].Equals("Delayed", StringComparison.OrdinalIgnoreCase)).ToList();
            return true;
        }

        /// <summary>Applies the matching rules in file order (service rules by service name, startup rules by title); a Blacklist rule rejects the item.</summary>
        public bool Apply(BootStoreItem item)
        {
            foreach (var rule in _rules ?? new List<string[]>())
            {
                var service = rule[1].Equals("Service", StringComparison.OrdinalIgnoreCase);
                if (service != (item.Kind == BootStoreItemKind.Service) || !rule[2].Equals(service ? item.SystemEntry : item.Title, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (rule[4].Equals("Blacklist", StringComparison.OrdinalIgnoreCase))
                    return false;
                item.OptimizedState = rule[4].Equals("Current", StringComparison.OrdinalIgnoreCase) ? item.OriginalState
                    : Enum.TryParse(rule[4], true, out BootStoreItemState state) ? state : item.OptimizedState;
                if (rule[3] != "")
                    item.IsSystem = rule[3].Equals("Y", StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }

        public bool Unload()
        {
            _rules = null;
            return true;
        }
    }

    public class BootApplyBackend : IBootApplyBackend
    {
        private int _sessionId = -1;

        [Dependency]
        public StartupChangeHelper StartupChangeHelper { get; set; }

        /// <summary>A new session loads that user's environment (HKEY_CURRENT_USER) once.</summary>
        public int SessionId
        {
            set
            {
                if (value == _sessionId || value < 0) return;
                StartupChangeHelper.LoadUserEnvironment(value);
                _sessionId = value;
            }
        }

        public bool ChangeStartupState(IStartupItemBase startupItem) => StartupChangeHelper.Change(startupItem);
    }
}
