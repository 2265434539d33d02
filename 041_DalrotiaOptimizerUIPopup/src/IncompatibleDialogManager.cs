/*
 * Handles the incompatible-product case: instead of building a dialog it shows a message box
 * naming the product given on the command line, and its setup and teardown do nothing.
 */
namespace Dalrotia.Optimizer.UI.Popup
{
    using System;
    using System.Linq;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.UI.Common;
    using global::Dalrotia.Optimizer.UI.Views;
    using global::Dalrotia.Optimizer.UI.ViewModels;
    using global::Dalrotia.Optimizer.UI.Resources.Text;
    using Microsoft.Practices.Unity;

    public class IncompatibleDialogManager : DialogManager
    {
        public IncompatibleDialogManager(IUnityContainer container) : base(container)
        {
            PopupType = PopupDialogType.Incompatible;
        }

        public override void Initialize()
        {
        }

        public override void Uninitialize()
        {
        }

        public override PopupDialog CreateDialog()
        {
            var args = Environment.GetCommandLineArgs();

            // GetCommandLineArgs includes the executable path, so three entries means exactly two
            // arguments; the second is the product name, e.g. "Some_Product" becomes "Some
            // Product" for both text and caption.
            if (args.Count() == 3)
            {
                var productName = args[2].Replace('_', ' ');
                GlobalFunctions.MessageBox(
                    string.Format(Localization.IncompatibleProductInstalledMsg, productName, Localization.QuaneTo),
                    productName,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
            }

            // Null is returned in every case, so callers never get a dialog object from this
            // manager.
            return null;
        }
    }
}
