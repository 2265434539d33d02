/*
 * Page shown when work is done. Unity injects the container through the Container property, and
 * its setter hands the container to SetDataContext to supply the page's data context.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;


namespace Dalrotia.SystemSpeedup.UI.Views.User_Controls
{
    /// <summary>
    /// Interaction logic for DonePage.xaml
    /// </summary>
    public partial class DonePage : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        public DonePage()
        {
            InitializeComponent();
        }
    }
}
