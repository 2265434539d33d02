/*
 * A ListView that copies its SelectedItems into a bindable dependency property after each
 * selection change. This lets bindings see the multi-selection, which the plain SelectedItems
 * property does not offer as a binding target.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;


namespace Dalrotia.Optimizer.UI.Common
{
    public class ListViewEx : ListView
    {
        /// <summary>
        /// Defaults to null until the first selection change.
        /// </summary>
        public static readonly DependencyProperty BindableSelectedItemsProperty = DependencyProperty.Register("BindableSelectedItems", typeof(IEnumerable), typeof(ListViewEx), new UIPropertyMetadata(null));
        public IEnumerable BindableSelectedItems
        {
            get
            {
                return (IEnumerable)GetValue(BindableSelectedItemsProperty);
            }
            set
            {
                SetValue(BindableSelectedItemsProperty, value);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Base handling runs first, so SelectedItems already reflects the change when it is
            // copied.
            base.OnSelectionChanged(e);
            this.BindableSelectedItems = this.SelectedItems;
        }   
    }
}
