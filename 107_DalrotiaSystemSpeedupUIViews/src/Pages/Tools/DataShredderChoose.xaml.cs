/*
 * Abstract base for a shredder page where options are chosen; subclasses supply only a feature
 * name. On injection, that name selects a named view model registration. The constructor sets up
 * its binding before any DataContext exists, so the binding takes effect once the view model
 * arrives. Two handlers adjust layout: one offsets the popup, the other keeps the badge beside the
 * shred button.
 */
using System;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public abstract partial class DataShredderChoose : UserControl, IHasDataContext
    {
        protected abstract string FeatureName { get; }

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // With FeatureName "FreeSpaceWiper", the key is "FreeSpaceWiperChooseViewModel".
                string key = FeatureName + "ChooseViewModel";
                if (value.IsRegistered<object>(key))
                {
                    DataContext = value.Resolve<object>(key);
                }
            }
        }

        protected DataShredderChoose()
        {
            InitializeComponent();
            // BooleanToVisibilityConverter maps ShowAccept true to Visible and false to Collapsed.
            AcceptGrid.SetBinding(VisibilityProperty,
                                 new Binding("ShowAccept")
                                 {
                                     Converter = new BooleanToVisibilityConverter()
                                 });
        }

        private void DeletionMethodsPopup_OnOpened(object sender, EventArgs e)
        {
            var popup = sender as Popup;
            if (popup != null)
            {
                // Content 200 high gives an offset of 200 / 2 + 15 = 115.
                popup.VerticalOffset = PopupContent.ActualHeight / 2 + 15;
            }
        }

        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        private void OnBtnShredSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The left margin equals the button's width, so a 90-wide button gives Thickness(90,
            // 0, 0, 40).
            this.ProBadge.Margin = new Thickness(btnShred.ActualWidth, 0, 0, 40);
        }
    }
}
