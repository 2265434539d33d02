/*
 * Code-behind for a XAML view that only loads its markup on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    public partial class ToggleSwitchSketch
    {
        public ToggleSwitchSketch()
        {
            InitializeComponent();
        }
    }
}
