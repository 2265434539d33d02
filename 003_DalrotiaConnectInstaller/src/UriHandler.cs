using System;
using System.Diagnostics;

namespace Dalrotia.Connect.Installer
{
    /// <summary>Opens a link clicked in the installer page in the default browser ("open").</summary>
    public class UriHandler
    {
        public void Handle(Uri uri)
        {
            Logger.Instance.Info($"UI click link {uri}");
            try
            {
                Process.Start(new ProcessStartInfo("open", $"\"{uri.AbsoluteUri}\"") { UseShellExecute = false });
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Logger.Instance.Warn($"Unable to open {uri}: {e.Message}");
            }
        }
    }
}
