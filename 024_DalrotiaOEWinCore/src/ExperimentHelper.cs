/*
 * Keeps the current experiment id and group. Updates go to both the shared OE settings and values
 * under a fixed registry key, and values are read back from the registry only when the in-memory
 * copy is empty. Two flags live under the same key: KeepLocalExperimentId, read once and cached,
 * and HasNewLocalExperimentId, read on every access. Registry failures never reach callers: reads
 * fall back to an empty string, flag writes are swallowed, and experiment writes are logged as
 * warnings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof (IExperimentHelper))]
    public class ExperimentHelper : IExperimentHelper
    {
        private const string RegistryKey = "HKEY_CLASSES_ROOT\\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}";
        private const string ExperimentIdKeyName = "ExperimentId";
        private const string ExperimentGroupKeyName = "ExperimentGroup";
        private const string KeepLocalExperimentIdKeyName = "KeepLocalExperimentId";
        private const string HasNewLocalExperimentIdKeyName = "HasNewLocalExperimentId";

        private readonly IRegistryAccess registryAccess;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private string experimentId;
        private string experimentGroup;
        private bool? keepLocalExperimentId;

        [ImportingConstructor]
        public ExperimentHelper(IRegistryAccess registryAccess)
        {
            this.registryAccess = registryAccess;
        }

        public bool KeepLocalExperimentId
        {
            get
            {
                // Cached after the first read. Any non-empty value, whatever its text, yields
                // true, while a missing value or a failed read fixes it at false for the lifetime
                // of this instance.
                if (!keepLocalExperimentId.HasValue)
                    keepLocalExperimentId = !string.IsNullOrEmpty(GetFromRegistry(KeepLocalExperimentIdKeyName));

                return keepLocalExperimentId.Value;
            }
        }

        public bool HasNewLocalExperimentId
        {
            get
            {
                bool hasNewLocalExInReg;
                // True only when the stored value parses as a boolean true, such as "True" or
                // "true". Missing, unreadable or unparsable values read as false.
                if (bool.TryParse(GetFromRegistry(HasNewLocalExperimentIdKeyName), out hasNewLocalExInReg) && hasNewLocalExInReg)
                    return true;

                return false;
            }
            set
            {
                try
                {
                    // True is written into the 64-bit registry view, while false deletes the value
                    // instead of storing false. Any exception is ignored, so a failed write goes
                    // unnoticed.
                    if (value)
                        registryAccess.SetValue(RegistryKey, HasNewLocalExperimentIdKeyName, true, RegistryView.Registry64);
                    else
                        registryAccess.DeleteValue(RegistryKey, HasNewLocalExperimentIdKeyName);
                }
                catch
                {
                }
            }
        }

        public void UpdateExperiment(string id, string group)
        {
            // The fields are set before the writes, so the getters return the new values even if
            // persisting fails. A null or empty value makes the next getter fall back to the
            // registry.
            experimentId = id;
            experimentGroup = group;

            Update(ExperimentIdKeyName, id);
            Update(ExperimentGroupKeyName, group);
        }

        public string GetExperimentId()
        {
            // An empty string also triggers a re-read, so a failed registry read is tried again on
            // every call instead of being cached.
            if (string.IsNullOrEmpty(experimentId))
                experimentId = GetFromRegistry(ExperimentIdKeyName);

            return experimentId;
        }

        public string GetExperimentGroup()
        {
            if (string.IsNullOrEmpty(experimentGroup))
                experimentGroup = GetFromRegistry(ExperimentGroupKeyName);

            return experimentGroup;
        }

        private string GetFromRegistry(string valueName)
        {
            try
            {
                return registryAccess.GetValue(RegistryKey, valueName);
            }
            catch
            {
                // default value for cached variables
                return string.Empty;
            }
        }

        private void Update(string key, string value)
        {
            UpdateOeSettings(key, value);
            UpdateRegistry(key, value);
        }

        private void UpdateOeSettings(string key, string value)
        {
            // Null or empty means clear: the entry is removed from the shared settings instead of
            // being set to an empty value.
            if (string.IsNullOrEmpty(value))
            {
                OeSharedSettingsAccessor.Instance.Remove(key);
            }
            else
            {
                OeSharedSettingsAccessor.Instance.Set(key, value);
            }
        }

        private void UpdateRegistry(string key, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    var currentValue = GetFromRegistry(key);
                    // Deletes only when a value with that name is present under the key.
                    if (!string.IsNullOrEmpty(currentValue))
                        registryAccess.DeleteValue(RegistryKey, key);
                }
                else
                {
                    registryAccess.SetValue(RegistryKey, key, value, RegistryView.Registry64);
                }
            }
            catch (Exception ex)
            {
                logger.Value.Warn(string.Format("Could not update or delete {0}. The value is '{1}'. {2}", key, value,
                    ex));
            }
        }
    }

}
