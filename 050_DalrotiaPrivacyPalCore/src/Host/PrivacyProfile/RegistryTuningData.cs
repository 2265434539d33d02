/*
 * Applies privacy tuning rules stored as registry values through the registry backend. Each rule
 * path is first resolved to one or more concrete keys. A path ending in a backslash-star wildcard
 * fans out to every direct subkey. Turn on, turn off and reset all write or delete the rule's
 * value on each key. Reading the current state and validation likewise check all resolved keys.
 * Values travel as strings and are converted to and from registry data using the rule's
 * RegistryValueKind.
 */
using System;
using System.Collections.Generic;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Microsoft.Win32;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
    public class RegistryTuningData : TuningData
    {
        private readonly IRegistryBackend _backend;

        public RegistryTuningData(IUnityContainer container) : base(container)
        {
            RuleType = TuningRuleType.Registry;
            _backend = container.Resolve<IRegistryBackend>();
        }

        /// <summary>
        /// Every resolved path is attempted even after a failure, because the results are combined
        /// with &amp;=. So the result is true only if all deletes or sets succeed. A wildcard with
        /// no subkeys yields no paths and returns true.
        /// </summary>
        private bool SetRule(TuningRule rule, string value)
        {
            var pathList = ResolvePath(rule.Path);

            var ret = true;
            foreach (var path in pathList)
            {
                if (TuningDefinitionsHelper.IsNoValue(value))
                {
                    ret &= _backend.DeleteValue(path, rule.Name, tryWow64: true);
                }
                else
                {
                    ret &= _backend.SetValue(path, rule.Name, Deserialize(value, rule.ValueType), rule.ValueType, tryWow64: true);
                }
            }

            return ret;
        }

        /// <summary>
        /// Example: "Software\X\*" whose key has subkeys A and B becomes "Software\X\A" and
        /// "Software\X\B". Any path without the trailing wildcard is used as is.
        /// </summary>
        private List<string> ResolvePath(string path)
        {
            if (!path.EndsWith("\\*"))
            {
                return new List<string> { path };
            }

            return ExpandPaths(path);
        }

        private List<string> ExpandPaths(string path)
        {
            path = path.Substring(0, path.IndexOf("\\*", StringComparison.OrdinalIgnoreCase));
            var subKeyList = _backend.GetSubKeyNames(string.Empty, path, tryWow64: true);

            var ret = new List<string>();
            foreach (var sub in subKeyList)
            {
                ret.Add(path + @"\" + sub);
            }

            return ret;
        }

        protected override bool TurnOnRule(TuningRule rule)
        {
            return SetRule(rule, rule.OnValue);
        }

        protected override bool TurnOffRule(TuningRule rule)
        {
            return SetRule(rule, rule.OffValue);
        }

        /// <summary>
        /// Resetting writes the value stored for the Unknown privacy level, which serves as the
        /// rule's initial value.
        /// </summary>
        protected override bool ResetToInitialRule(TuningRule rule)
        {
            return SetRule(rule, rule.ValueInLevel[Contracts.PrivacyLevel.Unknown]);
        }

        /// <summary>
        /// The rule reads as on only if the serialized value at every resolved path equals OnValue.
        /// The first mismatch returns OffValue. With no resolved paths the loop never runs, so the
        /// result is OnValue. Backend errors are rethrown with the rule name and path attached.
        /// </summary>
        public override string GetCurrentValue(TuningRule rule)
        {
            var pathList = ResolvePath(rule.Path);

            try
            {
                foreach (var path in pathList)
                {
                    if (rule.OnValue != Serialize(_backend.GetValue(path, rule.Name, null, tryWow64: true), rule.ValueType))
                    {
                        return rule.OffValue;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("RegistryTuningData.GetCurrentValue r:" + rule.Name + " p:" + rule.Path, e);
            }
            return rule.OnValue;
        }

        /// <summary>
        /// A stored kind of Unknown is accepted. Any other kind that differs from rule.ValueType on
        /// any path rejects the rule.
        /// </summary>
        public override bool IsValidRule(TuningRule rule)
        {
            var pathList = ResolvePath(rule.Path);

            foreach (var path in pathList)
            {
                var valueType = _backend.GetValueKind(path, rule.Name, tryWow64: true);
                if (valueType != RegistryValueKind.Unknown && valueType != rule.ValueType)
                {
                    Log.Error(LogModule.PrivacyPalPrivacyProfile,
                        $"AddRuleParts: rule type mismatch {rule.Path} {rule.Name} -> {valueType} != {rule.ValueType}");

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// param must be a boxed RegistryValueKind. The default null would fail on unboxing, so
        /// callers here always pass rule.ValueType.
        /// </summary>
        public override string Serialize(object val, object param = null)
        {
            return TuningDefinitionsHelper.SerializeRegistryValue((RegistryValueKind)param, val);
        }

        public override object Deserialize(string val, object param = null)
        {
            return TuningDefinitionsHelper.DeserializeRegistryValue((RegistryValueKind)param, val);
        }
    }
}
