/*
 * Records popup analytics and handles the popup's close and action buttons. Each analytics event
 * goes out by asking the optimizer host to start the popup executable with the popup name,
 * "mixpanel" and the event name as arguments. A "ShowScreen" event is sent once the container is
 * set. The action button sends "Action", starts the main application and closes the popup.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient; // the host client stand-in of 043
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Microsoft.Practices.Unity;
using ProcessLauncher = Dalrotia.Optimizer.Core.Common.Library.ProcessLauncher; // Optimizer's, in 043
using System.IO;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class PopupDialogViewModel : ViewModel2
    {
        readonly PopupDialogType _popupDialogType;

        protected override void OnContainerSet()
        {
            // The base runs first so that Container is set before anything that may depend on it.
            base.OnContainerSet();
            SendMixpanelEvent(_popupDialogType.ToString(), "ShowScreen");
        }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", () =>
                {
                    // The popup window is resolved by the registration name "PopupDialog" on each
                    // call, not held in a field.
                    var window = Container.Resolve<IShow>("PopupDialog");
                    window.Close();
                });
            }
        }

        public System.Windows.Input.ICommand ActionCommand
        {
            get
            {
                return GetCommand("ActionCommand", () =>
						{
							SendMixpanelEvent(_popupDialogType.ToString(), "Action");
							// The empty string means the main application starts with no
							// arguments.
							ProcessLauncher.StartFromAssemblyLocation("Dalrotia.PrivacyPal.UI.Application.exe", string.Empty);
							var window = Container.Resolve<IShow>("PopupDialog");
							window.Close();
						});
            }
        }

        /// <summary>
        /// Event sending never throws: if the host refuses the connection nothing is sent, and any
        /// exception is only logged as a tracking error.
        /// </summary>
        public void SendMixpanelEvent(string popupName, string eventName)
        {
            try
            {
                Log.Verbose(LogModule.UI, string.Format("Sending {0} event for {1} via new popup executable", eventName, popupName));
                var client = new OptimizerHostCommandsClient();
                if (client.Connect())
                {
                    string executablePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.PrivacyPal.UI.Popup.exe");
                    // For popup "X" and event "Action" the arguments are "X mixpanel Action"; the
                    // parts are not quoted, so a name with spaces arrives as several arguments.
                    string parameters = string.Format("{0} {1} {2}", popupName, "mixpanel", eventName);
                    // The process name passed to the host combines a fixed prefix with the event
                    // name, for example "OptimizerPopupAction".
                    client.StartProcess("OptimizerPopup" + eventName, executablePath, parameters, 0);
                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Tracking error: " + ex.Message);
            }
        }
    }
}
