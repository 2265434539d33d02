// The popup's module and the helpers its App calls (missing from the first commit), written from App.xaml.cs.
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.UI.Popup
{
    /// <summary>What the popup window and its view model resolve: the exception service and the texts.</summary>
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Container.RegisterType<IExceptionService, ExceptionService>(new ContainerControlledLifetimeManager());
            Container.RegisterInstance(new Localization());
        }
    }

    internal static class CommonFunctions
    {
        /// <summary>The "DisableHWAcceleration" setting of the General section is "1".</summary>
        public static bool IsHardwareAccelerationDisabled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\PrivacyPal\General"))
                    return key?.GetValue("DisableHWAcceleration")?.ToString() == "1";
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.UI, "Cannot read DisableHWAcceleration: " + e.Message);
                return false;
            }
        }
    }

    /// <summary>Whether the Spotlight product does the user messaging (then the popup keeps silent) is that product's
    /// own state, a host part outside this repository: here it never does.</summary>
    internal static class Spotlight
    {
        public static bool IsMessagingEnabled() => false;
    }
}
