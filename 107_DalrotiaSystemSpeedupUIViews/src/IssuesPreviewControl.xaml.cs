using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for IssuesPreviewControl.xaml.
    /// </summary>
    public partial class IssuesPreviewControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the IssuesPreviewControl class.
        /// </summary>
        public IssuesPreviewControl()
        {
            // No code-behind beyond loading the XAML.
            this.InitializeComponent();
        }
    }
}
