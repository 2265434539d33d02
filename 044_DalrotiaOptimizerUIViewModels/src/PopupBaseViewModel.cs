/*
 * Base for popup dialog view models: it supplies localized texts, the title, text-item styling
 * helpers, and Close and Action commands, and it reports popup events through the host commands
 * client. Each subclass names its popup type through GetPopupDialogType. That type is used as the
 * tracking name, as the "Do not show again" argument and as the container key used to find the
 * window to close. Attaching the container sends a "ShowScreen" event. Both commands set their
 * pressed flag and then close the window through DoCloseWindow, and the Action command also sends
 * its event after closing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public abstract class PopupBaseViewModel : ViewModel2
    {
        /// <summary>
        /// Resolved from the container on every read rather than stored, so bindings always get the
        /// container's current Localization instance.
        /// </summary>
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public string Title
        {
            get
            {
                return Localization.QuaneTo;
            }
        }

        /// <summary>
        /// True if the Action Button was pressed.
        /// </summary>
        public bool ActionButtonIsPressed { get; set; }

        /// <summary>
        /// True if the Close Button was pressed.
        /// </summary>
        public bool CloseButtonIsPressed { get; set; }

        /// <summary>
        /// Set to true when the container is attached. While it is false, ActionCommand still
        /// closes the popup but sends no "Action" event.
        /// </summary>
        public bool ActionButtonMixpanel { get; set; }

        /// <summary>
        /// Runs once the container is available, because reporting needs GetPopupDialogType. A
        /// subclass's override of that abstract method must already give a valid type at this
        /// point.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            this.ActionButtonMixpanel = true;
            SendMixpanelEvent(this.GetPopupDialogType().ToString(), "ShowScreen");
        }
        
        protected abstract PopupDialogType GetPopupDialogType();

        /// <summary>
        /// True if the user chose "Do not show again".
        /// </summary>
        public bool DontShowAgain { get; set; }

        public virtual bool ShowCheckBox
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShowSettingPanel
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Tracking runs the popup executable that sits in the same folder as this assembly,
        /// through the host commands client. For example, popupName "LowOnMemoryPopup" with
        /// eventName "ShowScreen" starts a process named "OptimizerPopupShowScreen" with the
        /// arguments "LowOnMemoryPopup mixpanel ShowScreen".
        /// </summary>
        public void SendMixpanelEvent(string popupName, string eventName)
        {
            try
            {
                Log.Verbose(LogModule.GUI, string.Format("Sending {0} event for {1} via new popup executable", eventName, popupName));

                var ohcc = new OptimizerHostCommandsClient();
                // When Connect returns false, the event is dropped without any error log. Only the
                // verbose line above is written.
                if (ohcc.Connect())
                {
                    var urlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");
                    var eventData = string.Format("{0} mixpanel {1}", popupName, eventName);

                    ohcc.StartProcess("OptimizerPopup" + eventName, urlPath, eventData, 0);
                    ohcc.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting or starting the process is logged and swallowed, so
                // tracking never throws into the command or OnContainerSet that called it.
                Log.Error(LogModule.GUI, "Tracking error: " + ex.Message);
            }
        }

        public void NotifyMixpanelFeatureUsed(FeatureUsedFeature feature)
        {
            this.SendMixpanelEvent(feature.ToString(), "FeatureUsed");
        }

        /// <summary>
        /// Application.FindResource throws when a key is missing, so the application's resources
        /// must define these font and brush keys before the item is built. Unlike the normal item,
        /// this one sets AutomationId from name.
        /// </summary>
        protected static PopupTextItem CreateGlaringTextItem(string name = "GlaringText", string text = "")
        {
            return new PopupTextItem
            {
                AutomationId = name,
                FontFamily = Application.Current.FindResource("BoldFontFamily"),
                FontSize = Application.Current.FindResource("MediumFontSize"),
                Foreground = Application.Current.FindResource("PrimaryBrush"),
                Margin = new Thickness(0d, 0d, 0d, 5d),
                LineHeight = 24d,
                Text = text
            };
        }

        protected static PopupTextItem CreateNormalTextItem(string name = "NormalText", string text = "")
        {
            return new PopupTextItem
            {
                FontFamily = Application.Current.FindResource("LightFontFamily"),
                FontSize = Application.Current.FindResource("SmallFontSize"),
                Foreground = Application.Current.FindResource("SecondaryBrush"),
                Margin = new Thickness(0d, 10d, 0d, 0d),
                Text = text
            };
        }

        /// <summary>
        /// Close order: first the "Do not show again" request, then its tracking event, then the
        /// window itself. The two DontShowAgain steps run only while the checkbox is ticked.
        /// </summary>
        protected void DoCloseWindow()
        {
            // The choice is passed to the popup executable as "<type> DoNotShowAgain", for example
            // "LowOnHardDiskPopup DoNotShowAgain", under the process name
            // "OptimizerPopupDoNotShowAgain".
            if (this.DontShowAgain)
            {
                var ohcc = new OptimizerHostCommandsClient();
                if (ohcc.Connect())
                {
                    var urlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");
                    var eventData = string.Format("{0} DoNotShowAgain", this.GetPopupDialogType().ToString());

                    ohcc.StartProcess("OptimizerPopupDoNotShowAgain", urlPath, eventData, 0);
                    ohcc.Disconnect();
                }
            }

            // Also reports the choice as a tracking event, separately from the request above.
            if (this.DontShowAgain)
            {
                SendMixpanelEvent(this.GetPopupDialogType().ToString(), "DoNotShowAgain");
            }
            
            // The window is found by the popup type's name, so each popup must be registered in
            // the container as IShow under exactly that name.
            var popup = Container.Resolve<IShow>(this.GetPopupDialogType().ToString());
            popup.Close();
        }

        public ICommand CloseWindow
        {
            get
            {
                return GetCommand("CloseWindow", () =>
                {
                    // The flag is set before closing, so it is already true while DoCloseWindow
                    // runs.
                    this.CloseButtonIsPressed = true;
                    this.DoCloseWindow();
                });
            }
        }

        #region Action
        public ICommand ActionCommand
        {
            get
            {
                return GetCommand("ActionCommand", () =>
                {
                    ActionButtonIsPressed = true;
                    // The window closes before any tracking. Low-memory and low-disk popups return
                    // here, so they never send an "Action" event, whatever ActionButtonMixpanel
                    // holds.
                    this.DoCloseWindow();
                    var popupDialogType = this.GetPopupDialogType();

                    if (popupDialogType == PopupDialogType.LowOnMemoryPopup ||
                        popupDialogType == PopupDialogType.LowOnHardDiskPopup)
                    {
                        return;
                    }

                    if (this.ActionButtonMixpanel)
                    {
                        SendMixpanelEvent(popupDialogType.ToString(), "Action");
                    }
                });
            }
        }

        public virtual bool HasDescriptionTitle
        {
            get
            {
                return false;
            }
        }
        
        #endregion
    }
}
