/*
 * Declares a user control that exposes one bindable ProfileItems collection, registered as a
 * dependency property that defaults to null; its CLR wrapper only forwards to GetValue and
 * SetValue.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class DiskOptimizerProfileSelector : UserControl
    {
        public DiskOptimizerProfileSelector()
        {
            InitializeComponent();
        }

        public ICollection ProfileItems
        {
            get { return (ICollection)GetValue(ProfileItemsProperty); }
            set { SetValue(ProfileItemsProperty, value); }
        }

        public static readonly DependencyProperty ProfileItemsProperty =
            DependencyProperty.Register("ProfileItems", typeof(ICollection), typeof(DiskOptimizerProfileSelector), new PropertyMetadata(null));
    }
}
