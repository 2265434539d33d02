// Code-behind of the Startup Guard popup's view (see StartupPreviewControl.xaml).
namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class StartupPreviewControl : System.Windows.Controls.UserControl
    {
        public StartupPreviewControl()
        {
            InitializeComponent();
        }
    }
}
