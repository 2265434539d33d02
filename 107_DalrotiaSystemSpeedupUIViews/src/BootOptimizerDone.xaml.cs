/*
 * A view whose only logic is the Container setter. When Unity builds the view up, it injects the
 * container, and the setter passes it to SetDataContext.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Common.Logger;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views {
    public partial class BootOptimizerDone : UserControl, IHasDataContext {

        [Dependency]
        public IUnityContainer Container {
            set {
                this.SetDataContext(value);
            }
        }

        public BootOptimizerDone() {
            InitializeComponent();
        }
    }
}
