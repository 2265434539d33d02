namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Shares its name with Microsoft.Win32.RegistryView; qualify it when both namespaces are
    /// imported.
    /// </summary>
    public enum RegistryView
    {
        Default,
        Registry32,
        Registry64,
        Primary,
        // Members the service host (061) uses that the enum lacked.
        View32 = Registry32, View64 = Registry64
    }
}
