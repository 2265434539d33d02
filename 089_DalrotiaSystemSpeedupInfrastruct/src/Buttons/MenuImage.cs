/*
 * An Image that opens an attached ContextMenu when the left mouse button is released over it, and
 * keeps that menu's DataContext equal to its own. The menu sits in a plain dependency property
 * rather than in the element tree, so the copying in OnPropertyChanged is what gives it its data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.Infrastructure.Buttons
{
    public class MenuImage : Image
    {
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(ContextMenu),typeof(MenuImage), new PropertyMetadata(null));

        [System.ComponentModel.Category("MenuImage")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public ContextMenu Menu
        {
            get { return (ContextMenu) GetValue(MenuProperty); }
            set { SetValue(MenuProperty,value); }
        }

        /// <summary>
        /// Covers both orders: a DataContext change is pushed to an existing menu, and a newly set
        /// menu takes the current DataContext.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.Property.Name)
            {
                case "DataContext":
                    if (Menu != null)
                    {
                        Menu.DataContext = e.NewValue;
                    }
                    break;

                case "Menu":
                    if (Menu != null)
                    {
                        Menu.DataContext = this.DataContext;
                    }
                    break;
            }
        }
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (this.Menu != null)
            {
                this.Menu.IsOpen = true;
            }
        }
    }
}
