/*
 * Declares a user control whose markup binds to three dependency properties: a profile items
 * collection, a flag for showing a loading animation and that animation's text. The CLR properties
 * only forward to GetValue and SetValue, so bindings and styles that set the dependency properties
 * bypass them.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class DiskOptimizerProfileEditor : UserControl
    {
        public DiskOptimizerProfileEditor()
        {
            InitializeComponent();
        }

        public ICollection ProfileItems
        {
            get { return (ICollection)GetValue(ProfileItemsProperty); }
            set { SetValue(ProfileItemsProperty, value); }
        }

        public bool ShowLoadingAnimation
        {
            get { return (bool)GetValue(ShowLoadingAnimationProperty); }
            set { SetValue(ShowLoadingAnimationProperty, value); }
        }

        public string LoadingAnimationText
        {
            get { return (string)GetValue(LoadingAnimationTextProperty); }
            set { SetValue(LoadingAnimationTextProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and no change callback is registered, so updates reach the markup only
        /// through bindings.
        /// </summary>
        public static readonly DependencyProperty ProfileItemsProperty =
            DependencyProperty.Register("ProfileItems", typeof(ICollection), typeof(DiskOptimizerProfileEditor), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowLoadingAnimationProperty =
            DependencyProperty.Register("ShowLoadingAnimation", typeof(bool), typeof(DiskOptimizerProfileEditor), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to null, like ProfileItems.
        /// </summary>
        public static readonly DependencyProperty LoadingAnimationTextProperty =
            DependencyProperty.Register("LoadingAnimationText", typeof(string), typeof(DiskOptimizerProfileEditor), new PropertyMetadata(null));
    }
}
