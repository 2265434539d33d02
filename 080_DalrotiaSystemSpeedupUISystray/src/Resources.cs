// The tray's resources (no .resx in the first commit): its icon, a blank placeholder (src/TrayIcon.ico).
using System.Drawing;

namespace Dalrotia.SystemSpeedup.UI.Systray.Properties
{
    internal static class Resources
    {
        internal static Icon TrayIcon => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Dalrotia.SystemSpeedup.UI.Systray.TrayIcon.ico"));
    }
}
