/*
 * Shows the boot optimizer hyper boost view. When Unity builds it up, the [Dependency] Container
 * setter hands the container to SetDataContext. The constructor only loads the XAML.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Common.Logger;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Helpers;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System.Windows.Controls;
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.Views {

    public partial class BootOptimizerHyperBoost : UserControl, IHasDataContext {

        [Dependency]
        public IUnityContainer Container {
            set {
                this.SetDataContext(value);
            }
        }

        public BootOptimizerHyperBoost() {
            InitializeComponent();
        }
    }
}
