/*
 * Code-behind for a startup preview user control. Its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for StartupPreviewControl.xaml
    /// </summary>
    public partial class StartupPreviewControl : UserControl
    {
        public StartupPreviewControl()
        {
            InitializeComponent();
        }
    }
}
