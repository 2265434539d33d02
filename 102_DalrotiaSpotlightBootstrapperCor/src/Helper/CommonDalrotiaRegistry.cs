/*
 * Reads, writes, deletes and renames registry values under one fixed HKEY_LOCAL_MACHINE class key,
 * so callers pass only value names.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(ICommonDalrotiaRegistry))]
    public class CommonDalrotiaRegistry : ICommonDalrotiaRegistry
    {
        public CommonDalrotiaRegistry(IRegistry registry)
        {
            _registry = registry;
        }

        public string Read(string valueName, string defaultValue)
        {
            return _registry.Read(CommonDalrotiaRegKeyFullPath, valueName, defaultValue);
        }

        public int Read(string valueName, int defaultValue)
        {
            return _registry.Read(CommonDalrotiaRegKeyFullPath, valueName, defaultValue);
        }

        public void Write(string valueName, string value)
        {
            _registry.Write(CommonDalrotiaRegKeyFullPath, valueName, value);
        }

        public void Delete(string valueName)
        {
            _registry.Delete(CommonDalrotiaRegKeyFullPath, valueName);
        }

        /// <summary>
        /// Writes the new name before deleting the old one, so if Write throws, the original value
        /// is still in place. A missing or empty value makes the call do nothing.
        /// </summary>
        public void RenameValue(string valueName, string newValueName)
        {
            // The cast selects the string overload of Read.
            var value = _registry.Read(CommonDalrotiaRegKeyFullPath, valueName, (string)null);
            if(string.IsNullOrEmpty(value)) return;

            _registry.Write(CommonDalrotiaRegKeyFullPath, newValueName, value);
            _registry.Delete(CommonDalrotiaRegKeyFullPath, valueName);
        }

        private const string CommonDalrotiaRegKey = @"Software\Classes\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}";
        private const string CommonDalrotiaRegKeyFullPath = @"HKEY_LOCAL_MACHINE\Software\Classes\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}";
        private readonly IRegistry _registry;
    }
}
