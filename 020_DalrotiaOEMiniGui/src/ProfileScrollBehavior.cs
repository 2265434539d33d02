/*
 * Links a scroll viewer to a profile view so that scrolling pulls the profile's service status
 * panel upward and shows a header background near the end of the view. Setting ScrollViewer moves
 * the ScrollChanged subscription from the old viewer to the new one. The handler then reads
 * ProfileView and HeaderBackground, which must both be set before the viewer scrolls.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.OE.MiniGui
{
    public class ProfileScrollBehavior : FrameworkElement
    {
        /// <summary>
        /// Upper bound on how far, in device-independent units, the status panel is pulled up.
        /// </summary>
        private double maxOffset = 47;

        public double MaxOffset
        {
            get { return this.maxOffset; }
            set { this.maxOffset = value; }
        }

        public static readonly DependencyProperty ScrollViewerProperty =
                    DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ProfileScrollBehavior), new PropertyMetadata(OnScrollViewerChanged));

        public static readonly DependencyProperty ProfileViewProperty =
                    DependencyProperty.Register("ProfileView", typeof(ProfileView), typeof(ProfileScrollBehavior));

        public static readonly DependencyProperty HeaderBackgroundProperty =
                    DependencyProperty.Register("HeaderBackground", typeof(FrameworkElement), typeof(ProfileScrollBehavior));

        public ProfileView ProfileView
        {
            get { return (ProfileView)GetValue(ProfileViewProperty); }
            set { SetValue(ProfileViewProperty, value); }
        }

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }

        public FrameworkElement HeaderBackground
        {
            get { return (FrameworkElement)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }


        private static void OnScrollViewerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var profileScrollBehavior = o as ProfileScrollBehavior;

            if (profileScrollBehavior == null)
            {
                return;
            }

            var oldScrollViewer = e.OldValue as ScrollViewer;
            var newScrollViewer = e.NewValue as ScrollViewer;

            if (oldScrollViewer != null)
            {
                oldScrollViewer.ScrollChanged -= profileScrollBehavior.OnScrollChanged;
            }

            if (newScrollViewer != null)
            {
                newScrollViewer.ScrollChanged += profileScrollBehavior.OnScrollChanged;
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged also fires for horizontal, extent and viewport changes; only vertical
            // movement is acted on.
            if (e.VerticalChange == 0)
            {
                return;
            }

            // Height of the profile view still below the scrolled-off part. For example, height
            // 300 and offset 250 give 50, so a header background 60 tall is shown.
            var evp = this.ProfileView.ActualHeight - e.VerticalOffset;

            this.HeaderBackground.Visibility = evp <= this.HeaderBackground.ActualHeight ? Visibility.Visible : Visibility.Hidden;

            // The panel moves at half the scroll speed: offset 60 gives 30, while offset 120 gives
            // 60, which the default maximum caps at 47.
            var offset = e.VerticalOffset * 0.5;

            if (offset > this.maxOffset)
            {
                offset = this.maxOffset;
            }
            
            // Thickness is a struct, so the margin is copied, changed and assigned back; changing
            // the copy alone would not move the panel.
            var t = this.ProfileView.ServiceStatusPanel.Margin;
            t.Top = -offset;
            this.ProfileView.ServiceStatusPanel.Margin = t;
        }
    }
}
