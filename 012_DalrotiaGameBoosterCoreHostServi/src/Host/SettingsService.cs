// The host's settings store (ISettingsService has no implementation in the first commit): one registry
// value per key under Software\Dalrotia\GameBooster\<section> of the hive that Root names.
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    public class SettingsService : ISettingsService
    {
        private const string BaseKey = @"Software\Dalrotia\GameBooster\";

        public SettingsServiceRoot Root { get; set; }

        public event SettingsValueChangedEventHandler ValueChanged;

        private RegistryKey Hive => Root == SettingsServiceRoot.Hkcu ? Registry.CurrentUser : Registry.LocalMachine;

        public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Ok };

        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            using (var key = Hive.CreateSubKey(BaseKey + args.Section))
                key.SetValue(args.Key, args.Value ?? string.Empty);
            ValueChanged?.Invoke(this, args);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            using (var key = Hive.OpenSubKey(BaseKey + args.Section))
                return new SettingsGetResponse { Response = EResponse.Ok, Value = key?.GetValue(args.Key)?.ToString() ?? args.Default };
        }

        public DefaultResponse ResetValues()
        {
            Hive.DeleteSubKeyTree(BaseKey.TrimEnd('\\'), false);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>True when the stored value, or else the default, is DefaultValue.Yes.</summary>
        public bool IsSettingSet(string settingSection, string settingKey, string defaultValue)
            => GetValue(new SettingsGetArgs { Section = settingSection, Key = settingKey, Default = defaultValue }).Value == DefaultValue.Yes;
    }
}
