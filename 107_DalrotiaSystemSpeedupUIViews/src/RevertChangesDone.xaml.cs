/*
 * View with no logic of its own. Unity injects the container after construction, and the setter
 * passes it to SetDataContext to supply the view's data.
 */
using System.Windows.Controls;

using Dalrotia.SystemSpeedup.UI.Common;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for RevertChangesDone.xaml
    /// </summary>
    public partial class RevertChangesDone : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public RevertChangesDone()
        {
            InitializeComponent();
        }
    }
}
