using System.Globalization;
using System.Threading;

namespace Dalrotia.Connect.Installer
{
    public static class CultureSetter
    {
        /// <summary>Makes the culture the current and default culture of every thread, for texts and formats.</summary>
        public static void SetCulture(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
