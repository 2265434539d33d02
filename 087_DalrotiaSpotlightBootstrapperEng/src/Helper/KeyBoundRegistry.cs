/*
 * Presents one registry key as a small settings store. Every read, write, delete and existence
 * check goes to IRegistry with the fixed root path, and the overloads that take subKeyName add it
 * after a backslash. All calls use RegistryView.Default, and one instance serves three registry
 * interfaces, which therefore share the root key.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using RegistryView = Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.RegistryView;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public class KeyBoundRegistry : ICommonDalrotiaRegistry, IDalrotiaSecurityRegistry, IBootstrapperRegistry
    {
        private readonly IRegistry _registry;
        private readonly string _rootKeyPath;

        public KeyBoundRegistry(IRegistry registry, string rootKeyPath)
        {
            _registry = registry;
            _rootKeyPath = rootKeyPath;
        }

        /// <summary>
        /// Overloads differ by argument count: two arguments address the root key and three address
        /// a subkey. Read("A", "B") reads value A at the root with default B, while Read("A", "B",
        /// "C") reads value B under subkey A with default C.
        /// </summary>
        public string Read(string valueName, string defaultValue)
        {
            return _registry.Read(_rootKeyPath, valueName, defaultValue, RegistryView.Default);
        }

        /// <summary>
        /// With root "Software\App" and subkey "Settings", the key read is "Software\App\Settings".
        /// </summary>
        public string Read(string subKeyName, string valueName, string defaultValue) =>
            _registry.Read(_rootKeyPath + "\\" + subKeyName, valueName, defaultValue, RegistryView.Default);

        public bool Read(string subKeyName, string valueName, bool defaultValue) =>
            _registry.Read(_rootKeyPath + "\\" + subKeyName, valueName, defaultValue, RegistryView.Default);

        public int Read(string valueName, int defaultValue)
        {
            return _registry.Read(_rootKeyPath, valueName, defaultValue, RegistryView.Default);
        }

        public bool Read(string valueName, bool defaultValue)
        {
            return _registry.Read(_rootKeyPath, valueName, defaultValue, RegistryView.Default);
        }

        public int Read(string subKeyName, string valueName, int defaultValue) =>
            _registry.Read(_rootKeyPath + "\\" + subKeyName, valueName, defaultValue, RegistryView.Default);

        /// <summary>
        /// Only a subkey form of Exists is offered.
        /// </summary>
        public bool Exists(string subKeyName, string valueName) =>
            _registry.Exists(_rootKeyPath + "\\" + subKeyName, valueName, RegistryView.Default);

        /// <summary>
        /// Write(name, value) writes at the root and Write(subKey, name, value) writes under the
        /// subkey, so an extra argument moves the write to another key.
        /// </summary>
        public void Write(string valueName, string value)
        {
            _registry.Write(_rootKeyPath, valueName, value, RegistryView.Default);
        }

        public void Write(string valueName, int value)
        {
            _registry.Write(_rootKeyPath, valueName, value, RegistryView.Default);
        }

        public void Write(string valueName, bool value)
        {
            _registry.Write(_rootKeyPath, valueName, value, RegistryView.Default);
        }

        public void Write(string subKeyName, string valueName, string value) =>
            _registry.Write(_rootKeyPath + "\\" + subKeyName, valueName, value, RegistryView.Default);

        public void Write(string subKeyName, string valueName, bool value) =>
            _registry.Write(_rootKeyPath + "\\" + subKeyName, valueName, value, RegistryView.Default);

        public void Write(string subKeyName, string valueName, int value) =>
            _registry.Write(_rootKeyPath + "\\" + subKeyName, valueName, value, RegistryView.Default);

        public void Delete(string valueName)
        {
            _registry.Delete(_rootKeyPath, valueName, RegistryView.Default);
        }

        public void Delete(string subKeyName, string valueName) =>
            _registry.Delete(_rootKeyPath + "\\" + subKeyName, valueName, RegistryView.Default);

        /// <summary>
        /// Copies a string value to the new name, then deletes the old one. A missing value, read
        /// as null, or an empty string makes this do nothing. Writing before deleting means a
        /// failed write leaves the original in place.
        /// </summary>
        public void RenameValue(string valueName, string newValueName)
        {
            var value = _registry.Read(_rootKeyPath, valueName, null, RegistryView.Default);
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            _registry.Write(_rootKeyPath, newValueName, value, RegistryView.Default);
            _registry.Delete(_rootKeyPath, valueName, RegistryView.Default);
        }
    }
}
