using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.OE.MiniGui
{
    public partial class ServicesView
    {
        public ServicesView()
        {
            InitializeComponent();
        }

        // Keeps the services list from scrolling on its own when it asks to be brought into view.
        private void ServicesListBox_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Only the list box's own event is stopped; requests arriving from other senders still
            // bubble on and can scroll.
            if (sender != servicesListBox) return;
            e.Handled = true;
        }
    }
}
