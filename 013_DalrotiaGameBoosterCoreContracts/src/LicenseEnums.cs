// The licence and settings enums and the settings-change delegate the contracts name (missing from the first commit; PrivacyPal 047 has its own copies).
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public enum LicenseProduct
    {
        Free = 1,
        Pro = 2,
        Demo = 3
    }

    [Serializable]
    public enum LicenseFeature
    {
        None,
        BoostGames,
        RamDisk,
        UseRamDisk,
        PredefinedApplications
    }

    /// <summary>Enabled, Yes and Success name the one "available" value.</summary>
    [Serializable]
    public enum LicenseFeatureAvailable
    {
        Enabled,
        Disabled,
        Hidden,
        Yes = Enabled,
        Success = Enabled
    }

    public enum SettingsServiceRoot
    {
        Hklm = 0,
        Hkcu = 1
    }

    public delegate void SettingsValueChangedEventHandler(object sender, SettingsSetArgs e);
}
