/*
 * Progress page. Unity injects the container through the Container property, whose setter passes
 * it to SetDataContext, which supplies this page's data context.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Views.User_Controls
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        public ProgressPage()
        {
            InitializeComponent();
        }
    }
}
