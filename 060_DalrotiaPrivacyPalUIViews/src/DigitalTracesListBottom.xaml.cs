/*
 * Code-behind for a user control that only loads its XAML and takes no container injection, so it
 * sets no DataContext of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Interaction logic for DigitalTracesListBottom.xaml
    /// </summary>
    public partial class DigitalTracesListBottom : UserControl
    {
        public DigitalTracesListBottom()
        {
            InitializeComponent();
        }
    }
}
