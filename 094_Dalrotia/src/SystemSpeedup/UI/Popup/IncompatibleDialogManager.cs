/*
 * Shows an incompatible-product alert as a plain message box rather than a popup dialog window,
 * taking the product name from the process command line. CreateDialog does all the work and always
 * returns null, so callers never get a dialog object back.
 */
using System;
using System.Linq;
using System.Windows;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public class IncompatibleDialogManager : DialogManager
    {
        public IncompatibleDialogManager(IUnityContainer container) : base(container)
        {
            PopupType = PopupDialogType.IncompatibleProductAlert;
        }

        public override void Initialize()
        {
        }

        public override void Uninitialize()
        {
        }

        public override PopupDialog CreateDialog()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            // Element 0 is the executable path, so exactly two arguments must follow; any other
            // count shows nothing.
            if (commandLineArgs.Count() == 3)
            {
                // Underscores stand in for spaces, so "Some_Product" becomes "Some Product", which
                // is used as both the message text and the box title.
                var productName = commandLineArgs[2].Replace('_', ' ');
                var msg = string.Format(Localization.IncompatibleProductInstalledMsg, productName, Localization.QuaneTo);
                GlobalFunctions.MessageBox(msg, productName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return null;
        }
    }
}
