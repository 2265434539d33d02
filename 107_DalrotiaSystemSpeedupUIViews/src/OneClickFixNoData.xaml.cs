/*
 * A view whose code-behind only loads its XAML. When Unity injects the Container property, the
 * setter passes the container to SetDataContext.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Infrastructure.Common.Logger;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views {
    public partial class OneClickFixNoData : UserControl, IHasDataContext {

        [Dependency]
        public IUnityContainer Container {
            set {
                this.SetDataContext(value);
            }
        }

        public OneClickFixNoData() {
            InitializeComponent();
        }
    }
}
