/*
 * A borderless Window whose title bar, control buttons and resize edges come from a themed
 * template and are wired up by name once that template is applied. OnInitialized loads the Style
 * keyed by this type, then OnApplyTemplate hooks the edge rectangles in ResizeGrid to
 * system-driven resizing, the header to dragging, and the minimize, restore and close buttons to
 * their handlers. Optional content properties let callers replace the title, the buttons or the
 * whole title bar; setting TitleBarReplacement empties and hides the built-in header parts.
 * Dragging and sizing are left to the operating system through DragMove and a WM_SYSCOMMAND
 * message.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dalrotia.SystemSpeedup.Infrastructure.Windows
{
    public class CustomWindow : System.Windows.Window
    {
        public static readonly DependencyProperty IconReplacementProperty = DependencyProperty.Register("IconReplacement",typeof(object),typeof(CustomWindow),new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register("HeaderMargin",typeof(Thickness),typeof(CustomWindow),new PropertyMetadata(new Thickness(0.0)));
        
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(double),typeof(CustomWindow), new PropertyMetadata(20.0));
        
        public static readonly DependencyProperty TitleBarReplacementProperty = DependencyProperty.Register("TitleBarReplacement",typeof(object),typeof(CustomWindow),new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent",typeof(object),typeof(CustomWindow),new PropertyMetadata(null));

        public static readonly DependencyProperty TitleContentProperty = DependencyProperty.Register("TitleContent",typeof(object),typeof(CustomWindow),new PropertyMetadata(null));
        
        public static readonly DependencyProperty TitleFontSizeProperty = DependencyProperty.Register("TitleFontSize",typeof(double),typeof(CustomWindow),new PropertyMetadata(18.0));
        
        public static readonly DependencyProperty TitleBarColorProperty = DependencyProperty.Register("TitleBarColor",typeof(Brush),typeof(CustomWindow),new PropertyMetadata(new SolidColorBrush(Colors.LightBlue)));

        public static readonly DependencyProperty TitleBarHeightProperty = DependencyProperty.Register("TitleBarHeight", typeof(double), typeof(CustomWindow), new PropertyMetadata(30.0));

        /// <summary>
        /// WM_SYSCOMMAND, sent with a system command code as wParam.
        /// </summary>
        private const uint WmSysCommand = 0x0112;

        /// <summary>
        /// SC_SIZE; resizeWindow adds a ResizeDirection value to it to pick the edge or corner
        /// being dragged.
        /// </summary>
        private const int Sc_Size = 0xF000;
        
        [DllImport("user32.dll" , CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam,IntPtr lParam);

        /// <summary>
        /// Binds the default style key to this type and coerces WindowStyle to None whatever value
        /// is set, so the system frame and caption never appear and the template's header takes
        /// their place.
        /// </summary>
        static CustomWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow),new FrameworkPropertyMetadata(typeof(CustomWindow)));
            WindowStyleProperty.OverrideMetadata(typeof(CustomWindow),new FrameworkPropertyMetadata(System.Windows.WindowStyle.None,null,(DependencyObject d, object baseValue) =>
            {
                return System.Windows.WindowStyle.None;
            }));
        }

        /// <summary>
        /// Each button is hooked only if the template has a Button with that exact name; a missing
        /// or differently typed part is skipped without error.
        /// </summary>
        private void initializeButtons()
        {
            if (this.GetTemplateChild("MinimalizeButton") is Button minimalizeButton)
            {
                minimalizeButton.Click += MinimizeWindow;
            }

            if (this.GetTemplateChild("RestoreButton") is Button restoreButton)
            {
                restoreButton.Click += RestoreWindow;
            }

            if (this.GetTemplateChild("CloseButton") is Button closeButton)
            {
                closeButton.Click += CloseWindow;
            }
        }

        protected void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between Normal and Maximized, and any state other than Normal, Minimized
        /// included, goes to Normal. When no ButtonContent replaces the buttons, the clicked
        /// button's text becomes "2" after maximizing and "1" after restoring; the cast assumes the
        /// sender is a Button, which holds for the template's RestoreButton.
        /// </summary>
        protected void RestoreWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = (this.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal);
            if (ButtonContent == null)
            {
                switch (this.WindowState)
                {
                    case System.Windows.WindowState.Minimized:
                        break;
                    case System.Windows.WindowState.Maximized:
                        ((Button) sender).Content = "2";
                        break;
                    case System.Windows.WindowState.Normal:
                        ((Button) sender).Content = "1";
                        break;
                    default:
                        break;
                }
            }
        }

        protected void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hides Window.WindowStyle with a plain auto-property, so assigning it through this type
        /// stores only a field and leaves the coerced dependency property at None.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new WindowStyle WindowStyle { get; set; }

        [System.ComponentModel.Category("CustomWindow.TitleBar")]
        [System.ComponentModel.Description("Die Höhe der Title-Bar.")]
        public double TitleBarHeight
        {
            get { return (double) GetValue(TitleBarHeightProperty); }
            set { SetValue(TitleBarHeightProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow.TitleBar")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public Brush TitleBarColor
        {
            get { return (Brush) GetValue(TitleBarColorProperty); }
            set { SetValue(TitleBarColorProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow.TitleBar")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public double TitleFontSize
        {
            get { return (double) GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow.TitleBar")]
        [System.ComponentModel.Description("Diese Control ersetzt die Title-Bar(ohne Buttons).Wenn das TitleBarReplacement gesetzt ist, wird diese Control deaktiviert")]
        public object TitleContent
        {
            get { return GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow")]
        [System.ComponentModel.Description("Mit dieser Control können die Buttons ersetzt werden.Wenn das TitleBarReplacement gesetzt ist, wird diese Control deaktiviert")]
        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow.TitleBar")]
        [System.ComponentModel.Description("Hier kann man den Inhalt einbringen, der die Titelleiste vollständig ersetzt.\nUm die Move-Funktionalität zu gewährleisten muss ein Handler\nPreviewMouseLeftButtonDown = \"OnMoveWindow\"\nmit dem betreffenden Element registriert werden.")]
        public object TitleBarReplacement
        {
            get { return GetValue(TitleBarReplacementProperty); }
            set { SetValue(TitleBarReplacementProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow.Icon")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public double IconWidth
        {
            get { return (double) GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow.TitleBar")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public Thickness HeaderMargin
        {
            get { return (Thickness) GetValue(HeaderMarginProperty); }
            set { SetValue(HeaderMarginProperty, value); }
        }

        [System.ComponentModel.Category("CustomWindow")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public object IconReplacement
        {
            get { return GetValue(IconReplacementProperty); }
            set { SetValue(IconReplacementProperty, value); }
        }

        public CustomWindow()
        {
            
        }

        /// <summary>
        /// Loads the Style keyed by the CustomWindow type from the resources in scope; FindResource
        /// throws when no such resource exists, so the theme dictionary must be available before
        /// any instance is initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Style = (Style) FindResource(typeof(CustomWindow));
            
        }

        #region Initialize Resizing

        /// <summary>
        /// Values 1 to 8 are added to Sc_Size, so Left sends 0xF000 + 1 = 0xF001 and BottomRight
        /// 0xF008; the numbering follows the system's order of sizing edges and cannot be changed
        /// without changing which edge moves.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }
        /// <summary>
        /// Only direct Rectangle children of the template part named ResizeGrid are hooked;
        /// OnResizeWindow then picks the direction from each rectangle's Name.
        /// </summary>
        private void initializeResizing()
        {
            if (this.GetTemplateChild("ResizeGrid") is Grid g)
            {
                foreach (UIElement child in g.Children)
                {
                    if (child is Rectangle r)
                    {
                        r.PreviewMouseLeftButtonDown += OnResizeWindow;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the resize to the system's own sizing loop by sending WM_SYSCOMMAND to this
        /// window's handle; it relies on the window already being shown, as it is when a mouse
        /// press on an edge triggers it.
        /// </summary>
        private void resizeWindow(ResizeDirection direction)
        {
            SendMessage(((System.Windows.Interop.HwndSource) PresentationSource.FromVisual(this)).Handle,
                WmSysCommand, 
                (IntPtr) (Sc_Size + (int) direction), IntPtr.Zero);
        }

        #endregion
        /// <summary>
        /// All wiring here happens before base.OnApplyTemplate, on the parts of the newly applied
        /// template. With no TitleBarReplacement and a positive TitleBarHeight, dragging goes to
        /// HeaderContentControl when it has content and to HeaderRectangle otherwise, custom
        /// TitleContent or ButtonContent collapses the matching built-in panel, and the default
        /// buttons are wired only without ButtonContent. A height of zero or less wires nothing but
        /// resizing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            initializeResizing();
            if (TitleBarReplacement == null)
            {
                if (TitleBarHeight > 0)
                {
                    
                    if (this.GetTemplateChild("HeaderContentControl") is ContentControl ibs && ibs.Content!=null)
                    {
                        ibs.PreviewMouseLeftButtonDown += OnMoveWindow;
                    }
                    else 
                        if (this.GetTemplateChild("HeaderRectangle") is Rectangle r)
                        {
                            r.PreviewMouseLeftButtonDown += OnMoveWindow;
                        }

                    if (TitleContent != null)
                    {
                        disableHeaderContentPanel();
                    }
                    if (ButtonContent != null)
                    {
                        disableButtonsPanel();
                    }
                    else
                    {
                        initializeButtons();
                    }

                    
                }
            }
            else
            {
                // With a full replacement both partial content properties are cleared and the
                // built-in button and header panels are emptied and collapsed; the header
                // rectangle is only hidden, so it keeps its layout space.
                TitleContent = null;
                ButtonContent = null;
                this.disableButtonsPanel();
                this.disableHeaderContentPanel();
                if (this.GetTemplateChild("HeaderRectangle") is Rectangle header)
                {
                    header.Visibility = Visibility.Hidden;
                }
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Depth-first search below parent for the first FrameworkElement whose Name equals name,
        /// checking each child before its descendants, and returning null when none matches. Like
        /// IsChildElement, it does not look beneath children that are not FrameworkElements.
        /// </summary>
        private FrameworkElement findChildByName(DependencyObject parent, string name)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                if (VisualTreeHelper.GetChild(parent, i) is FrameworkElement fe)
                {
                    if ((fe.GetValue(FrameworkElement.NameProperty)).Equals(name))
                    {
                        return fe;
                    }

                    FrameworkElement f = findChildByName(fe, name);
                    if (f != null)
                    {
                        return f;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the panel's children before collapsing it, so the default header content is gone
        /// and not merely hidden.
        /// </summary>
        private void disableHeaderContentPanel()
        {
            if (this.GetTemplateChild("HeaderContentPanel") is DockPanel dp)
            {
                dp.Children.Clear();
                dp.Visibility = Visibility.Collapsed;
            }
        }

        private void disableButtonsPanel()
        {
                if (this.GetTemplateChild("ButtonsPanel") is StackPanel sp)
                {
                    sp.Children.Clear();
                    sp.Visibility = Visibility.Collapsed;
                }
        }

        /// <summary>
        /// Starts a drag of the window unless the pointer is directly over the Icon, over
        /// IconReplacement itself, or over an element whose TemplatedParent is IconReplacement, so
        /// presses on the icon area do not move the window. DragMove needs the left button to be
        /// down, which holds because this handler is attached to PreviewMouseLeftButtonDown.
        /// </summary>
        protected void OnMoveWindow(object sender, MouseButtonEventArgs e)
        {
            if(Icon == null || Mouse.DirectlyOver!=Icon)
                if(Mouse.DirectlyOver!=IconReplacement)
                    if (IconReplacement == null || !(Mouse.DirectlyOver is FrameworkElement &&
                          ((FrameworkElement) Mouse.DirectlyOver).TemplatedParent == IconReplacement))
                {
                    this.DragMove();
                    
                }
        }

        /// <summary>
        /// Maps the Name of the pressed edge rectangle to a ResizeDirection; a rectangle with any
        /// other name is ignored. The cast assumes the sender is a FrameworkElement, which every
        /// hooked Rectangle is.
        /// </summary>
        protected void OnResizeWindow(object sender, MouseButtonEventArgs e)
        {
            switch ((sender as FrameworkElement).Name)
            {
                case "top":
                    resizeWindow(ResizeDirection.Top);
                    break;

                case "bottom":
                    resizeWindow(ResizeDirection.Bottom);
                    break;

                case "left":
                    resizeWindow(ResizeDirection.Left);
                    break;

                case "right":
                    resizeWindow(ResizeDirection.Right);
                    break;

                case "topLeft":
                    resizeWindow(ResizeDirection.TopLeft);
                    break;

                case "topRight":
                    resizeWindow(ResizeDirection.TopRight);
                    break;

                case "bottomLeft":
                    resizeWindow(ResizeDirection.BottomLeft);
                    break;
                case "bottomRight":
                    resizeWindow(ResizeDirection.BottomRight);
                    break;
            }
        }
    }
}
