using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel;
using EventHandler = System.EventHandler;
using Binding = System.Windows.Data.Binding;
using Image = System.Windows.Controls.Image;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Styles.Windows
{
    /// <summary>
    /// Benutzerdefinierter Window mit var. Styles
    /// </summary>
    public class CustomWindow : Window
    {
        /// <summary>
        /// P/Invoke without global parameterdefinitions please specify!
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// MONITORINFO is a class, so the runtime passes it by reference and GetMonitorInfo fills
        /// the same instance the caller reads from afterwards.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        #region public struct POINT
        /// <summary>
        /// Struktur, die die x- und y-Koordinaten eines Punktes darstellt.
        /// </summary>
        public struct POINT
        {
            #region Konstruktor

            /// <summary>
            /// Konstruktor übergeben
            /// </summary>
            /// <param name="x">x-Koordinate</param>
            /// <param name="y">y-Koordinate</param>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
            #endregion

            #region Variable
            public int x;
            public int y;
            #endregion
        }
        #endregion
                
        #region public class MONITORINFO
        /// <summary>
        /// Enthält Informationen über einen Anzeigebildschirm in einem Anzeige-Multimonitorsystem.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MONITORINFO
        {
            #region Variable

            /// <summary>
            /// DWORD cbSize;
            /// Die Größe der Struktur in Bytes. Legen Sie dieses Mitglied auf sizeof(MONITORINFO) oder sizeof(MONITORINFOEX) fest, bevor Sie die GetMonitorInfo-Funktion aufrufen.
            /// Dieses Member bestimmt, ob GetMonitorInfo eine MONITORINFO-Struktur oder eine MONITORINFOEX-Struktur speichert.
            /// <para/>
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            /// <summary>
            /// RECT rcMonitor;
            /// Ein RECT-Get, das die Anzeigebildschirmkoordinaten der Anzeigemonitor-Rechteckangabe.<para/>
            /// </summary>
            public RECT rcMonitor;

            /// <summary>
            /// Ein RECT-Get, das die für Anwendungen verfügbaren Bildschirmkoordinaten des Arbeitsbereichs auf dem Anzeigemonitor angibt. Der CHAR-Wert entspricht abzüglich der Windows-Taskleiste. oder anderer App-Welt-Fenster.
            /// Die Angabe ist in der Regel die gleichen wie die rcMonitor-Element, sofern der Wert nicht leer ist.
            /// <para/>
            /// </summary>
            public RECT rcWork;

            /// <summary>
            /// Eine Reihe von Flags, die Attribute der Anzeige darstellen. Dieses Attribut gibt derzeit nur, ob der Monitor das primäre Display ist.<para/>
            /// Get - Der Monitor ist der Wert des primären Anzeige.
            /// </summary>
            public int dwFlags;
            #endregion
        }
        #endregion

        #region public struct RECT

        /// <summary>
        /// Die Struktur, die die Koordinaten der oberen linken und unteren rechten Ecke eines Rechtecks zu definieren.
        /// </summary>
        public struct RECT
        {
            #region Konstruktoren
            /// <summary>
            /// RECT-Struct initialisieren
            /// </summary>
            /// <param name="left">x- ecke</param>
            /// <param name="top">y- Ecke</param>
            /// <param name="right">x- Ecke + Breite</param>
            /// <param name="bottom">y-Ecke + Höhe</param>
            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            /// <summary>
            /// RECT-Klasse von einem anderen RECT-Klasse Initialisieren
            /// </summary>
            public RECT(RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            } 
            #endregion

            #region Variable
            /// <summary>
            /// x-Koordinate der oberen linken Ecke des Rechtecks.
            /// </summary>
            public int left;
            /// <summary>
            /// y-Koordinate der oberen linken Ecke des Rechtecks.
            /// </summary>
            public int top;
            /// <summary>
            /// x-Koordinate der unteren rechten Ecke des Rechtecks.
            /// </summary>
            public int right;
            /// <summary>
            /// y-Koordinate der unteren rechten Ecke des Rechtecks.
            /// </summary>
            public int bottom;

            /// <summary>
            /// leere RECT-Struct
            /// </summary>
            public static readonly RECT Empty = new RECT(0, 0, 0, 0); 
            #endregion

            #region Properties
            /// <summary>
            /// Ermitteln Sie die Breite der Rect-Struct
            /// </summary>
            public int Width { get { return Math.Abs(right - left); } }  // Abs needed for BIDI OS
            /// <summary>
            /// Ermitteln Sie die Höhe der Rect-Struct
            /// </summary>
            public int Height { get { return bottom - top; } }
            /// <summary>
            /// Ermittelt ist RECT-Strucuter leer?
            /// </summary>
            public bool IsEmpty { get { return left >= right || top >= bottom; } }
            #endregion

            #region override ToString,Equals,GetHashCode Methodes
            /// <summary>
            /// Die tostring methode überschreiben und gibt die rect struct per String zurück
            /// </summary>
            public override string ToString()
            {
                // Only the all-zero rectangle prints as empty; other empty rectangles, such as
                // (5,5,5,5), print their coordinates.
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }
            /// <summary>
            /// Übergeben Sie ein Objekt zu dem angegebenen Objekt ist gleich zu diesem Case. Andernfalls False.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            /// <summary>
            /// Ermitteln Sie den aktuellen Hash-Code für dieses Objekt.
            /// </summary>
            public override int GetHashCode()
            {
                // The hash is the sum of the four fields, so rectangles with swapped coordinates
                // hash alike; equal rectangles always get equal hashes, which is all Equals
                // requires.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }
            #endregion

            #region operators
            /// <summary>
            /// Gibt es angegebene RECT - Strukturobjekte ist gleich?!
            /// </summary>
            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            /// <summary>
            /// Gibt es angegebene RECT - Strukturobjekte nicht ist gleich?!
            /// </summary>
            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
            #endregion
        }
        #endregion

        #region public struct MINMAXINFO
        /// <summary>
        /// The field order must match the native MINMAXINFO layout, because WmGetMinMaxInfo copies
        /// this struct to and from the message's lParam memory.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
        #endregion
     
        #region Dependencies

        #region public static readonly DependencyProperty WindowMarginProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung eines seitlichen Randes für das Fenster
        /// </summary>
        public static readonly DependencyProperty WindowMarginProperty
            = DependencyProperty.Register("WindowMargin", typeof(Thickness), typeof(CustomWindow),
                                        new PropertyMetadata(new Thickness(0)));
        #endregion

        #region public static readonly DependencyProperty ResizePossibleProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung ob der Benutzer das Resizing verwenden kann.
        /// </summary>
        public static readonly DependencyProperty ResizePossibleProperty
            = DependencyProperty.Register("ResizePossible", typeof(bool), typeof(CustomWindow),
                                        new PropertyMetadata(true));
        #endregion

        #region public static readonly DependencyProperty RadiusProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung ob er Border rechteckig oder runde Ecken hat
        /// </summary>
        public static readonly DependencyProperty RadiusProperty
            = DependencyProperty.Register("Radius", typeof(CornerRadius), typeof(CustomWindow),
                                        new PropertyMetadata(new CornerRadius(0.0)));
        #endregion

        #region public static readonly DependencyProperty IconReplacementProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für eine selbstdefinierte Darstellung des PNG/ICON aus dem oberen linken Eck und
        /// </summary>
        public static readonly DependencyProperty IconReplacementProperty
            = DependencyProperty.Register("IconReplacement", typeof(object), typeof(CustomWindow),
                                        new PropertyMetadata(null));
        #endregion

        #region public static readonly DependencyProperty HeaderMarginProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung des Margins des geteilten Headers.
        /// </summary>
        public static readonly DependencyProperty HeaderMarginProperty
            = DependencyProperty.Register("HeaderMargin", typeof(Thickness), typeof(CustomWindow),
                                        new PropertyMetadata(new Thickness(0.0)));
        #endregion

        #region public static readonly DependencyProperty IconWidthProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Breite des Symboles
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty
            = DependencyProperty.Register("IconWidth", typeof(double), typeof(CustomWindow),
                                        new PropertyMetadata(20.0));
        #endregion

        #region public static readonly DependencyProperty TitleBarReplacementProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung der Titelleiste
        /// </summary>
        public static readonly DependencyProperty TitleBarReplacementProperty
            = DependencyProperty.Register("TitleBarReplacement", typeof(object), typeof(CustomWindow),
                                        new PropertyMetadata(null));
        #endregion

        #region public static readonly DependencyProperty ButtonContentProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung des Buttonbereiches 
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty
           = DependencyProperty.Register("ButtonContent", typeof(object), typeof(CustomWindow),
                                       new PropertyMetadata(null));
        #endregion

        #region public static readonly DependencyProperty TitleContentProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung des Titelbereiches 
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty
            = DependencyProperty.Register("TitleContent", typeof(object), typeof(CustomWindow),
                                        new PropertyMetadata(null));
        #endregion

        #region public static readonly DependencyProperty TitleFontSizeProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung der Schriftart des Titels.
        /// </summary>
        public static readonly DependencyProperty TitleFontSizeProperty
            = DependencyProperty.Register("TitleFontSize", typeof(double), typeof(CustomWindow),
                                        new PropertyMetadata(18.0));
        #endregion

        #region public static readonly DependencyProperty TitleBarColorProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung der Hintergirundfarbe des Titels
        /// </summary>
        public static readonly DependencyProperty TitleBarColorProperty
            = DependencyProperty.Register("TitleBarColor", typeof(Brush), typeof(CustomWindow),
                                        new PropertyMetadata(new SolidColorBrush(Colors.LightBlue)));
        #endregion

        #region public static readonly DependencyProperty TitleBarHeightProperty
        /// <summary>
        /// Abhängigkeitseigenschaft für die Einstellung der Höhe der des Titels
        /// </summary>
        public static readonly DependencyProperty TitleBarHeightProperty
            = DependencyProperty.Register("TitleBarHeight", typeof(double), typeof(CustomWindow),
                                        new PropertyMetadata(30.0));
        #endregion
        #endregion

        #region Initialize

        #region static CustomWindow
        /// <summary>
        /// bearbeiten der WindowStyle und Templates
        /// </summary>
        static CustomWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
            // The coerce callback returns None whatever is asked for, so the window never gets a
            // system frame and the template draws the whole chrome.
            WindowStyleProperty.OverrideMetadata(
                typeof(CustomWindow), new FrameworkPropertyMetadata(
                    WindowStyle.None, null,
                    new CoerceValueCallback(delegate(DependencyObject d, object baseValue)
                    {
                        return WindowStyle.None;
                    })));
        }
        #endregion
                
        #region OnInitialized

        /// <summary>
        /// Hier wird die Zuordnung der Ressouren zum Fenster gemacht.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            try
            {
                // If no style is found for this type the exception is swallowed, and the window
                // keeps whatever style the caller assigns.
                Style = ((Style)FindResource(typeof(CustomWindow)));
            }
            catch
            { // excep so nothing here the user must assign manually
            }
        }
        #endregion

        #region OnApplyTemplate
        /// <summary>
        /// initializeButtons, OnMoveWindow
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The hook can only be added once the native handle exists, so it is attached in
            // SourceInitialized and not here.
            SourceInitialized += win_SourceInitialized;

            initializeResizing();

            if (TitleBarReplacement == null)
            {
                if (TitleBarHeight > 0)
                {
                    // Dragging is attached to the header content only if it has content; otherwise
                    // the header rectangle takes the drag.
                    ContentControl cc = GetTemplateChild("HeaderContentControl") as ContentControl;
                    if (cc != null && cc.Content != null)
                    {
                        cc.PreviewMouseLeftButtonDown += OnMoveWindow;
                    }
                    else
                    {
                        Rectangle HeaderRectangle = GetTemplateChild("HeaderRectangle") as Rectangle;
                        if (HeaderRectangle != null)
                        { HeaderRectangle.PreviewMouseLeftButtonDown += OnMoveWindow; }
                    }

                    if (TitleContent != null)
                    {
                        // A caller-supplied title replaces the built-in header panel, which is
                        // emptied and collapsed.
                        disableHeaderContentPanel();
                    }

                    if (ButtonContent != null)
                    {
                        disableButtonsPanel();
                    }
                    else
                    {
                        // The built-in buttons are wired only when no replacement button content
                        // is given, because disableButtonsPanel removes them otherwise.
                        initializeButtons();
                    }

                }
            }
            else // Titleleiste vollständig ersetzt
            {
                // A full title bar replacement overrides the partial title and button
                // replacements, so both are cleared before their panels are removed.
                TitleContent = null;
                ButtonContent = null;
                disableButtonsPanel();
                disableHeaderContentPanel();
                Rectangle HeaderRectangle = GetTemplateChild("HeaderRectangle") as Rectangle;
                if (HeaderRectangle != null)
                { HeaderRectangle.Visibility = Visibility.Hidden; }
                ((FrameworkElement)TitleBarReplacement).PreviewMouseLeftButtonDown += OnMoveWindow;
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Die Initialisierung der Buttons
        /// </summary>
        private void initializeButtons()
        {
            Button minimalize = GetTemplateChild("MinimalizeButton") as Button;
            if (minimalize != null)
                minimalize.Click += MinimizeWindow;

            Button maximaize = GetTemplateChild("RestoreButton") as Button;
            if (maximaize != null)
                maximaize.Click += RestoreWindow;

            Button close = GetTemplateChild("CloseButton") as Button;
            if (close != null)
                close.Click += CloseWindow;
        }
        #endregion

        #region WindowState
        /// <summary>
        /// Minimiert das Fenster.
        /// </summary>
        protected void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Stellt den vorigen Zustand wieder her.
        /// </summary>
        protected void RestoreWindow(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                // Going from Normal to Maximized removes the border and margin so the maximized
                // window fills the work area without a visible gap.
                BorderThickness = new Thickness(0);
                // Damit beim Maximieren der Margin nicht nochmal gesetzt werden muss, wird er vor dem Maximieren auf Null gesetzt
                WindowMargin = new Thickness(0);
            }
            else if (WindowState == WindowState.Maximized)
            {
                // Going back to Normal restores a 1-pixel border and a 7-unit margin; these values
                // must stay in step with the ones set in OnMoveWindow.
                BorderThickness = new Thickness(1);
                // Margin auf 7 zurücksetzen, da er bei Maximieren wieder auf Null gesetzt wird
                WindowMargin = new Thickness(7);
            }

            // The state change comes after the border and margin change, so the layout is already
            // adjusted when the window resizes.
            WindowState = (WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;
            if (ButtonContent == null)
            {
                switch (WindowState)
                {
                    case WindowState.Minimized:
                        break;

                    // This cast assumes the handler is attached to a Button, as initializeButtons
                    // does; the glyph shown depends on the new state.
                    case WindowState.Maximized:
                        ((Button)sender).Content = (object)"\uE084";
                        // Edge resizing is turned off while maximized and turned back on in
                        // Normal.
                        ResizePossible = false;
                        break;

                    case WindowState.Normal:
                        ((Button)sender).Content = (object)"\uE077";
                        ResizePossible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Schließt das Fenster.
        /// </summary>
        protected void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region WindowMessage

        /// <summary>
        /// Represents the method that will handle window events
        /// </summary>
        public static event EventHandler<WindowMessageEventArgs> WindowMessage;

        /// <summary>
        /// The event is static, so every CustomWindow in the process raises it and listeners
        /// receive a null sender; the window is identified by the hwnd in the arguments.
        /// </summary>
        protected static void OnWindowMessage(WindowMessageEventArgs e)
        {
            // Copying the delegate first avoids a race in which the last listener unsubscribes
            // between the null check and the call.
            EventHandler<WindowMessageEventArgs> loMessage = WindowMessage;

            if (loMessage != null)
            {
                loMessage(null, e);
            }
        }
        #endregion

        private void win_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;

            // ToInt32 throws on a 64-bit process when the handle does not fit in 32 bits; the
            // check only skips a zero handle.
            if (windowHandle.ToInt32() != 0)
            {
                HwndSource source = HwndSource.FromHwnd(windowHandle);
                source.AddHook(new HwndSourceHook(WindowProc));
            }
        }

        #region WindowProc
        private const int WM_CLOSE = 0x0010;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int WM_COPYDATA = 0x004A;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_USER = 0x0400;

        /// <summary>
        /// WindowProc
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // see http://msdn.microsoft.com/en-us/library/aa969475.aspx
                case WM_CLOSE:        // im TitleBar der rechte Button
                case WM_QUERYENDSESSION:
                case WM_COPYDATA:
                // The three messages just above WM_USER are private to the application and are
                // passed to listeners like the system messages.
                case WM_USER + 1:
                case WM_USER + 2:
                case WM_USER + 3:
                    OnWindowMessage(new WindowMessageEventArgs(hwnd, msg, wParam, lParam));
                    break;
                case WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;
                default: 
                    break;
            }
            // Returning zero without setting handled lets WPF and the default window procedure
            // also process every message, including WM_CLOSE.
            return IntPtr.Zero;
        }

        /// <summary>
        /// WmGetMinMaxInfo
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            
            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;

            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is relative to the monitor, so it is the offset of the
                // work area inside the monitor; for example, with a taskbar 40 pixels high at the
                // top it is (0, 40).
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                // The maximized size is the work area size, so the maximized window never covers
                // the taskbar; for example, a 1920x1080 monitor with a 40-pixel taskbar gives
                // 1920x1040.
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            // The changed structure must be written back into lParam or Windows keeps its own
            // maximize values.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        #endregion
                       
        #region private FrameworkElement findChildByName(DependencyObject parent, string name)
        /// <summary>
        /// Sucht nach einem Child im XAML mit dem angegebenen Name.
        /// </summary>
        private FrameworkElement findChildByName(DependencyObject parent, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child != null)
                {
                    // The search is depth-first and returns the first match in visual-tree order.
                    if (child.GetValue(NameProperty).Equals(name))
                    {
                        return child;
                    }

                    FrameworkElement res = findChildByName(child, name);
                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            return null;
        }
        #endregion

        #region disableHeaderContentPanel
        /// <summary>
        /// 
        /// disableHeaderContentPanel
        /// 
        /// </summary>
        private void disableHeaderContentPanel()
        {
            DockPanel HeaderContentPanel = GetTemplateChild("HeaderContentPanel") as DockPanel;
            if (HeaderContentPanel != null)
            {
                HeaderContentPanel.Children.Clear();
                HeaderContentPanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region disableButtonsPanel
        private void disableButtonsPanel()
        {
            StackPanel ButtonsPanel = GetTemplateChild("ButtonsPanel") as StackPanel;
            if (ButtonsPanel != null)
            {
                ButtonsPanel.Children.Clear();
                ButtonsPanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        
        #region OnMoveWindow
        protected void OnMoveWindow(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts a drag; double clicks fall through with no effect.
            if (e.ClickCount == 1)
            {
                if (Icon != null)
                {
                    if ((object)Mouse.DirectlyOver == Icon)
                    { return; }
                }

                if (Mouse.DirectlyOver == IconReplacement)
                { return; }

                // With a replacement title bar, clicks on text blocks showing the caption button
                // glyphs are excluded from dragging so those buttons still receive the click.
                if (TitleBarReplacement != null && Mouse.DirectlyOver is TextBlock &&
                    (((TextBlock)Mouse.DirectlyOver).Text == "\uE018"
                    || ((TextBlock)Mouse.DirectlyOver).Text == "\uE019"
                    || ((TextBlock)Mouse.DirectlyOver).Text == "\uE017"
                    || ((TextBlock)Mouse.DirectlyOver).Text == "\uE077"
                    || ((TextBlock)Mouse.DirectlyOver).Text == "\uE084"))
                { return; }

                if (Mouse.DirectlyOver is FrameworkElement
                    && TitleBarReplacement == null && IconReplacement != null && ((FrameworkElement)Mouse.DirectlyOver).TemplatedParent == IconReplacement)
                {
                    return;
                }

                // A click anywhere inside a button, including its template parts, must not start a
                // drag.
                if (ParentIsButton(Mouse.DirectlyOver))
                {
                    return;
                }

                WindowState oldState = WindowState;
                // DragMove blocks until the mouse is released and may change WindowState, for
                // example when a window is dropped on the top screen edge.
                DragMove();
                if (oldState != WindowState)
                {
                    if (ButtonContent == null)
                    {
                        switch (WindowState)
                        {
                            case WindowState.Minimized:
                                break;

                            // These values mirror RestoreWindow so border, margin and resize state
                            // match however the window became maximized or normal.
                            case WindowState.Maximized:
                                ResizePossible = false;
                                BorderThickness = new Thickness(0);
                                WindowMargin = new Thickness(0);
                                break;
                            case WindowState.Normal:
                                ResizePossible = true;
                                BorderThickness = new Thickness(1);
                                WindowMargin = new Thickness(7);
                                break;
                        }
                    }
                }
            }
        }
        #endregion

        #region ParentIsButton
        private bool ParentIsButton(IInputElement directlyOver)
        {
            DependencyObject current = directlyOver as FrameworkElement;

            // The walk goes up templated parents first and logical parents after, so it also finds
            // a Button whose template produced the element that was hit.
            while (current != null && (current is FrameworkElement))
            {
                if (current is Button) { return true; }
                DependencyObject parent = (current as FrameworkElement).TemplatedParent;
                if (parent == null)
                {
                    current = (current as FrameworkElement).Parent;
                }
                else
                {
                    current = (DependencyObject)parent;
                }
            }
            return false;
        }
        #endregion

        private T FindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            T parent = VisualTreeHelper.GetParent(child) as T;
            if (parent != null)
            {
                return parent;
            }
            // The recursion has no stopping point if no ancestor of type T exists: once the parent
            // is null, GetParent is called on null.
            return FindParent<T>(VisualTreeHelper.GetParent(child));
        }
        #endregion
        #region public Properties

        #region [Browsable(false)] public new WindowStyle WindowStyle
        /// <summary>
        /// WindowStyle
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new WindowStyle WindowStyle { get; set; }
        #endregion

        #region public double TitleBarHeight
        /// <summary>
        /// Die Höhe der Title-Bar.
        /// </summary>
        [Category("CustomWindow.TitleBar")]
        [Description("Die Höhe der Title-Bar.")]
        public double TitleBarHeight
        {
            get { return (double)GetValue(TitleBarHeightProperty); }
            set { SetValue(TitleBarHeightProperty, value); }
        }
        #endregion

        #region public Brush TitleBarColor
        [Category("CustomWindow.TitleBar")]
        [Description("Die Dokumentation wird später erstellt.")]
        public Brush TitleBarColor
        {
            get { return (Brush)GetValue(TitleBarColorProperty); }
            set { SetValue(TitleBarColorProperty, value); }
        }
        #endregion

        #region public double TitleFontSize
        [Category("CustomWindow.TitleBar")]
        [Description("Die Dokumentation wird später erstellt.")]
        public double TitleFontSize
        {
            get { return (double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }
        #endregion

        #region public object TitleContent
        /// <summary>
        /// Diese Control ersetzt die Title-Bar(ohne Buttons).Wenn das TitleBarReplacement gesetzt ist, wird diese Control deaktiviert
        /// </summary>
        [Category("CustomWindow.TitleBar")]
        [Description("Diese Control ersetzt die Title-Bar(ohne Buttons)."
            + "Wenn das TitleBarReplacement gesetzt ist, wird diese Control deaktiviert")]
        public object TitleContent
        {
            get
            {
                return (object)GetValue(TitleContentProperty);
            }
            set { SetValue(TitleContentProperty, value); }
        }
        #endregion

        #region public object ButtonContent
        /// <summary>
        /// Mit dieser Control können die Buttons ersetzt werden.Wenn das TitleBarReplacement gesetzt ist, wird diese Control deaktiviert
        /// </summary>
        [Category("CustomWindow")]
        [Description("Mit dieser Control können die Buttons ersetzt werden."
            + "Wenn das TitleBarReplacement gesetzt ist, wird diese Control deaktiviert")]
        public object ButtonContent
        {
            get { return (object)GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        } 
        #endregion

        #region public object TitleBarReplacement
        /// <summary>
        /// Hier kann man den Inhalt einbringen, der die Titelleiste vollständig ersetzt.
        /// Um die Move-Funktionalität zu gewährleisten muss ein Handler
        /// PreviewMouseLeftButtonDown = "OnMoveWindow"
        /// mit dem betreffenden Element registriert werden.
        /// </summary>
        [Category("CustomWindow.TitleBar")]
        [Description("Hier kann man den Inhalt einbringen, der die Titelleiste vollständig ersetzt.\n" +
                     "Um die Move-Funktionalität zu gewährleisten muss ein Handler\n" +
                     "PreviewMouseLeftButtonDown = \"OnMoveWindow\"\n" +
                     "mit dem betreffenden Element registriert werden.")]
        public object TitleBarReplacement
        {
            get { return (object)GetValue(TitleBarReplacementProperty); }
            set { SetValue(TitleBarReplacementProperty, value); }
        }
        #endregion

        #region public double IconWidth
        [Category("CustomWindow.Icon")]
        [Description("Die Dokumentation wird später erstellt.")]
        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }
        #endregion

        #region public Thickness HeaderMargin
        [Category("CustomWindow.TitleBar")]
        [Description("Die Dokumentation wird später erstellt.")]
        public Thickness HeaderMargin
        {
            get { return (Thickness)GetValue(HeaderMarginProperty); }
            set { SetValue(HeaderMarginProperty, value); }
        }
        #endregion

        #region public object IconReplacement
        [Category("CustomWindow")]
        [Description("Die Dokumentation wird später erstellt.")]
        public object IconReplacement
        {
            get { return (object)GetValue(IconReplacementProperty); }
            set { SetValue(IconReplacementProperty, value); }
        }
        #endregion

        #region public CornerRadius Radius
        [Category("CustomWindow")]
        [Description("Die Dokumentation wird später erstellt.")]
        public CornerRadius Radius
        {
            get { return (CornerRadius)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        
        }
        #endregion

        #region public Thickness WindowMargin
        /// <summary>
        /// WindowMargin
        /// </summary>
        public Thickness WindowMargin
        {
            get { return (Thickness)GetValue(WindowMarginProperty); }
            set { SetValue(WindowMarginProperty, value); }
        }
        #endregion

        #region public bool ResizePossible
        public bool ResizePossible
        {
            get { return (bool)GetValue(ResizePossibleProperty); }
            set { SetValue(ResizePossibleProperty, value); }
        }
        #endregion

        #endregion

        #region Resizing
        /// <summary>
        /// enum ResizeDirection
        /// </summary>
        private enum ResizeDirection
        {
            /// <summary>
            /// The values are added to a base command in resizeWindow, so they must keep the order
            /// the window system uses for sizing from an edge or corner.
            /// </summary>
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
        /// resize
        /// </summary>
        private void initializeResizing()
        {
            Grid resizeGrid = GetTemplateChild("ResizeGrid") as Grid;
            if (resizeGrid != null)
            {
                foreach (var child in resizeGrid.Children)
                {
                    var rect = child as Rectangle;
                    if (rect != null)
                    {
                        rect.PreviewMouseLeftButtonDown += OnResizeWindow;
                    }
                }
            }
        }

        /// <summary>
        /// resize
        /// </summary>
        private void resizeWindow(ResizeDirection direction)
        {
            var source = PresentationSource.FromVisual(this) as HwndSource;
            // 61440 is the system sizing command; adding the direction starts a modal resize from
            // that edge, for example 61440 + 3 resizes from the top.
            SendMessage(source.Handle, (uint)WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        /// <summary>
        /// P/Invoke sendMessage
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        protected void OnResizeWindow(object sender, MouseButtonEventArgs e)
        {
            // The rectangles in ResizeGrid must carry exactly these names; a rectangle with any
            // other name does nothing when clicked.
            switch ((sender as FrameworkElement).Name)
            {
                case "top":
                    {
                        resizeWindow(ResizeDirection.Top);
                        break;
                    }
                case "bottom":
                    {
                        resizeWindow(ResizeDirection.Bottom);
                        break;
                    }
                case "left":
                    {
                        resizeWindow(ResizeDirection.Left);
                        break;
                    }
                case "right":
                    {
                        resizeWindow(ResizeDirection.Right);
                        break;
                    }
                case "topLeft":
                    {
                        resizeWindow(ResizeDirection.TopLeft);
                        break;
                    }
                case "topRight":
                    {
                        resizeWindow(ResizeDirection.TopRight);
                        break;
                    }
                case "bottomLeft":
                    {
                        resizeWindow(ResizeDirection.BottomLeft);
                        break;
                    }
                case "bottomRight":
                    {
                        resizeWindow(ResizeDirection.BottomRight);
                        break;
                    }
            }
        }
        #endregion
    }
}
