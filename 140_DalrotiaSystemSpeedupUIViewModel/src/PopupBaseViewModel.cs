/*
 * Base class for notification popups. Each subclass supplies its PopupDialogType, and that value
 * keys the analytics events, the don't-show-again argument and the IShow window resolved for
 * closing. A "shown" event is sent once the container is set. The close command and the action
 * command both go through DoCloseWindow, and the action command then sends a click event for most
 * dialog types. The static factories create the bold and light text lines used by subclass text
 * lists.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Microsoft.WindowsAPICodePack.Dialogs;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Models;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public abstract class PopupBaseViewModel : ViewModel2
    {
		/// <summary>
		/// The name of this value is used as the IShow registration name, so it must match the name
		/// under which the popup window is registered.
		/// </summary>
		protected abstract PopupDialogType GetPopupDialogType();

        public object Texts { get { return Container.Resolve<Localization>(); } }
        public string Title { get { return Localization.QuaneTo; } }
        public bool ActionButtonIsPressed { get; set; }
        public bool CloseButtonIsPressed { get; set; }
		public bool ActionButtonMixpanel { get; set; }

		protected override void OnContainerSet()
		{
			base.OnContainerSet();

			// Starts as true so action clicks are tracked; a subclass or caller can clear it to
			// skip the click event.
			ActionButtonMixpanel = true;

			MixpanelHelper.SendEventThroughMaintenanceExe(MixpanelEventName.SystemSpeedupEvent, 
				MixpanelEventKey.PopupKey, GetPopupDialogType().ToString() + ":shown");
		}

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

        public void NotifyMixpanelFeatureUsed(FeatureUsedFeature feature)
        {
            MixpanelHelper.SendEventThroughMaintenanceExe(MixpanelEventName.FeatureUsed, MixpanelEventKey.FeatureUsedKey, feature.ToString());
        }

        /// <summary>
        /// Creates the emphasized line style: bold family, medium size, primary brush and a fixed
        /// 24 line height.
        /// </summary>
        protected static PopupTextItem CreateGlaringTextItem(string name = "GlaringText", string text = "")
		{
			return new PopupTextItem()
			{
                AutomationId = name,
				FontFamily = Application.Current.FindResource("BoldFontFamily"),
				FontSize = Application.Current.FindResource("MediumFontSize"),
				Foreground = Application.Current.FindResource("PrimaryBrush"),
				Margin = new Thickness(0, 0, 0, 5),
				LineHeight = 24,
				Text = text
			};
		}

		/// <summary>
		/// Creates the secondary line style: light family, small size, secondary brush and a top
		/// margin of 10. Subclasses adjust individual items afterwards.
		/// </summary>
		protected static PopupTextItem CreateNormalTextItem(string name = "NormalText", string text = "")
		{
			return new PopupTextItem()
			{
				FontFamily = Application.Current.FindResource("LightFontFamily"),
				FontSize = Application.Current.FindResource("SmallFontSize"),
				Foreground = Application.Current.FindResource("SecondaryBrush"),
				Margin = new Thickness(0, 10, 0, 0),
				Text = text
			};
		}

        /// <summary>
        /// Persists the opt-out by asking the host to start the popup executable beside this
        /// assembly. If Connect fails, nothing is started, but the "disabled" event is still sent
        /// and the window still closes.
        /// </summary>
        protected void DoCloseWindow()
        {
			if (DontShowAgain)
			{
				var applicationHostClient = new OptimizerHostCommandsClient();
				if (applicationHostClient.Connect())
				{
                    var uiPopupApplicationPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                   
                    // For example, a StartupGuard popup passes "StartupGuard DoNotShowAgain".
                    var argument = $"{GetPopupDialogType().ToString()} DoNotShowAgain"; 

                    applicationHostClient.StartProcess("SystemSpeedupPopupDoNotShowAgain", uiPopupApplicationPath, argument, 0);

                    applicationHostClient.Disconnect();
                }
			}

			if (DontShowAgain)
			{
				MixpanelHelper.SendEventThroughMaintenanceExe(MixpanelEventName.UserClicked, 
					MixpanelEventKey.MouseEventTypeKey, GetPopupDialogType().ToString() + ":disabled");
			}

            Container.Resolve<IShow>(GetPopupDialogType().ToString()).Close();
        }

        public ICommand CloseWindow
        {
            get
            {
                return GetCommand("CloseWindow", () =>
                {
					CloseButtonIsPressed = true;
                    DoCloseWindow();
                });
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                // The window closes before any analytics are sent. Restarts and LicenseExpired
                // return early, so their action clicks are never reported as "action button"
                // events.
                return GetCommand("ActionCommand", () =>
                {
                    ActionButtonIsPressed = true;
                  
                    DoCloseWindow();
					
					if (GetPopupDialogType() == PopupDialogType.Restarts 
						|| GetPopupDialogType() == PopupDialogType.LicenseExpired)
					{
						return;
					}

					if (ActionButtonMixpanel)
					{
						MixpanelHelper.SendEventThroughMaintenanceExe(MixpanelEventName.UserClicked, 
							MixpanelEventKey.MouseEventTypeKey, GetPopupDialogType().ToString() + ":action button");
					}
				});
            }
        }

        public virtual bool HasDescriptionTitle { get { return false; } }
    }
}
