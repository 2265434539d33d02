/*
 * View with no logic of its own; Unity injects the container into the write-only Container
 * property, which passes it to SetDataContext.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class FileSearch : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set => this.SetDataContext(value);
        }

        public FileSearch()
        {
            InitializeComponent();
        }
    }
}
