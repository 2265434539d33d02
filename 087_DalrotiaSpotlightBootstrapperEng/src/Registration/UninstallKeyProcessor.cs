/*
 * Finds Windows uninstall entries that match a detection description and passes each one to a
 * callback, together with this object as the registry operations. It searches the 32-bit and then
 * the 64-bit view and every hive the info lists. There it takes the subkeys of the uninstall key
 * whose names match the product-code pattern and keeps those whose named value matches the value
 * pattern. Process runs the callback for each match, while Select yields callback results lazily.
 * Each match carries its hive, view and full key name, so GetValue and SetDwordValue act in the
 * view where the key was found.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Guards;
    using Configuration;
    using Logging;
    using DryIocAttributes;
    using Helper;
    using RegistryHive = Microsoft.Win32.RegistryHive;
    using WindowsRegistry;

    [ExportEx(typeof(IUninstallKeyProcessor))]
    public sealed class UninstallKeyProcessor : IUninstallKeyProcessor, IRegistryOperations
    {
        private const string UninstallSubKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        private readonly ILogger _logger = LoggerFactory.GetLogger<UninstallKeyProcessor>();
        private readonly IRegistry _registry;
        /// <summary>
        /// Order sets the output order: matches from the 32-bit view come before those from the
        /// 64-bit view.
        /// </summary>
        private readonly RegistryView[] _registryViews =
        {
            RegistryView.Registry32,
            RegistryView.Registry64
        };

        public UninstallKeyProcessor(IRegistry registry)
        {
            _registry = registry;
        }

        public void Process<T>(UninstallKeyDetectionInfo info, Func<IRegistrySubKey, IRegistryOperations, T> success)
        {
            Process(info).ForEach(result =>
            {
                _logger.Info($"Registry key matching the condition found in {result.Hive}");
                success(result, this);
            });
        }

        /// <summary>
        /// Lazy: the registry is read and matches are logged only as the caller enumerates, and
        /// again on each new enumeration.
        /// </summary>
        public IEnumerable<T> Select<T>(UninstallKeyDetectionInfo info, Func<IRegistrySubKey, IRegistryOperations, T> success)
        {
            var results = Process(info);
            foreach (var registrySubKey in results)
            {
                _logger.Info($"Registry key matching the condition found in {registrySubKey.Hive}");
                yield return success(registrySubKey, this);
            }
        }

        public bool SetDwordValue(IRegistrySubKey key, string valueName, int data)
        {
            var value = _registry.Write(key.FullKeyName, valueName, data, key.View);
            return value;
        }

        public string GetValue(IRegistrySubKey key, string valueName)
        {
            // Passing null as the default lets a missing value come back as null.
            var value = _registry.Read(key.FullKeyName, valueName, (string)null, key.View);
            return value;
        }

        private IEnumerable<IRegistrySubKey> Process(UninstallKeyDetectionInfo info)
        {
            // The null check runs at call time, but the per-view searches inside SelectMany run
            // only when the result is enumerated.
            Guard.NotNull(info, nameof(info));

            return _registryViews.SelectMany(view => Process(info, view));
        }

        private IEnumerable<IRegistrySubKey> Process(UninstallKeyDetectionInfo info, RegistryView view)
        {
            // Any view other than Registry64 is logged as 32 bit.
            var bitness = view == RegistryView.Registry64 ? "64 bit" : "32 bit";
            _logger.Info($"Detecting uninstall entry with condition '{info.ValueCondition}' for {bitness}");

            return info.RegistryHives.SelectMany(hive => ProcessHive(hive, view, info));
        }

        private IEnumerable<IRegistrySubKey> ProcessHive(RegistryHive hive, RegistryView view, UninstallKeyDetectionInfo info)
        {
            var productCodes = _registry.GetSubKeys(hive, view, UninstallSubKey)
                                        .Where(productCode => info.ProductCodePattern.IsMatch(productCode))
                                        .Select(productCode => new RegistrySubKey(hive, view, UninstallSubKey, productCode))
                                        .Cast<IRegistrySubKey>();

            // Each candidate is kept only if its condition value, read in the same view it was
            // listed in, matches.
            return productCodes.Where(keyInfo =>
            {
                return hasMatchingValue(keyInfo);
            });

            bool hasMatchingValue(IRegistrySubKey keyInfo)
            {
                var value = _registry.Read(keyInfo.FullKeyName, info.ValueCondition.ValueName, (string)null, view);
                // A missing value never matches, whatever the pattern.
                return value != null && info.ValueCondition.Pattern.IsMatch(value);
            }
        }

        private class RegistrySubKey : IRegistrySubKey
        {
            public RegistrySubKey(RegistryHive hive, RegistryView view, string parent, string subKey)
            {
                Hive = hive;
                View = view;
                Parent = parent;
                SubKey = subKey;
            }

            public RegistryHive Hive { get; }

            public RegistryView View { get; }

            public string Parent { get; }

            public string SubKey { get; }

            /// <summary>
            /// For example, LocalMachine with subkey "ExampleApp" gives
            /// "HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\ExampleApp".
            /// </summary>
            public string FullKeyName => string.Join(@"\", ConvertToName(Hive), Parent, SubKey);

            private string ConvertToName(RegistryHive hive)
            {
                switch (hive)
                {
                    case RegistryHive.ClassesRoot:
                        return @"HKEY_CLASSES_ROOT";
                    case RegistryHive.CurrentUser:
                        return @"HKEY_CURRENT_USER";
                    case RegistryHive.LocalMachine:
                        return @"HKEY_LOCAL_MACHINE";
                    case RegistryHive.Users:
                        return @"HKEY_USERS";
                    case RegistryHive.PerformanceData:
                        return @"HKEY_PERFORMANCE_DATA";
                    case RegistryHive.CurrentConfig:
                        return @"HKEY_CURRENT_CONFIG";
                    case RegistryHive.DynData:
                        return @"HKEY_DYN_DATA";
                    default:
                        // A hive outside the listed ones throws when the full name is built.
                        throw new ArgumentOutOfRangeException(nameof(hive), hive, null);
                }
            }
        }
    }
}
