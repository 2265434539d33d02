/*
 * Code-behind for the disks health view that only builds its XAML content through
 * InitializeComponent.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DisksHealthControl.xaml
    /// </summary>
    public partial class DisksHealthControl : UserControl
    {
        public DisksHealthControl()
        {
            this.InitializeComponent();
        }
    }
}
