namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Hklm is zero, so it is the default root when none is set.
    /// </summary>
    public enum SettingsServiceRoot
    {
        Hklm = 0,
        Hkcu = 1,

        // The names the code uses, the same values as above
        CurrentMachine = Hklm,
        CurrentUser = Hkcu
    }
}
