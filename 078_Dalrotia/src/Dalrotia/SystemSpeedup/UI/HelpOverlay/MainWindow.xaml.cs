/*
 * Shows a help overlay on top of the main application window: it reads which automation elements
 * are visible, matches their ids against help entries in JSON files, and draws a small blue marker
 * with a tooltip beside each one. The constructor walks the visible UI Automation tree first, then
 * CreateEllipse loads the JSON and calls DrawEllipce per match. DrawEllipce resizes this window to
 * the target window's bounds and converts screen pixels to device-independent units with the
 * shared DPI fields. Any exception during construction closes the overlay, and losing focus also
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Reflection;
using System.Diagnostics.Eventing.Reader;
using Automation.Libs.Core;
using Overlay;
using Newtonsoft.Json;
using System.IO;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.UI.HelpOverlay
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Resolved once when the type is initialised; used both for the visibility walk and for
        /// finding each element to mark.
        /// </summary>
        public static AutomationElement handle = CoreUI.GetWindowHandle("Dalrotia.SystemSpeedup.UI.Application");
        /// <summary>
        /// Reads the non-public SystemParameters properties "DpiX" and "Dpi" by reflection;
        /// dividing a pixel value by these and multiplying by 96 gives WPF units, e.g. 300 px at
        /// 144 dpi is 200 units.
        /// </summary>
        public static PropertyInfo dpiXProperty = typeof(System.Windows.SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
        public static PropertyInfo dpiYProperty = typeof(System.Windows.SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
        public static int dpiX = (int)dpiXProperty.GetValue(null, null);
        public static int dpiY = (int)dpiYProperty.GetValue(null, null);
        
        public MainWindow()
        {
            List<String> list = new List<String>();
            this.ShowInTaskbar = false;
            try
            {
                InitializeComponent();
                // Collects the automation ids in depth-first order; CreateEllipse then draws only
                // for ids present in this list.
                GetVisibleElementFromWindow(handle, ref list);
                CreateEllipse(list);
            }
            catch 
            {
                // A failure anywhere, such as a missing JSON file or an element that cannot be
                // found, closes the overlay instead of showing a partial one.
                this.Close();
            }
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Clicking outside the overlay deactivates it, which dismisses the help.
            this.Close();
        }
        /// <summary>
        /// Returns the target window's screen rectangle in physical pixels as [Left, Right, Top,
        /// Bottom]; callers index pos[0] as left and pos[2] as top. It also resizes the app's main
        /// window to cover that rectangle.
        /// </summary>
        private List<double> GetRect()
        {
            CoreWinAPI.Rect rct = new CoreWinAPI.Rect();
            IntPtr hWnd = CoreUI.GetWindowPtr("Dalrotia.SystemSpeedup.UI.Application");
            CoreWinAPI.GetWindowRect(hWnd, ref rct);
            Resize(rct.Left, rct.Right, rct.Top, rct.Bottom);
            List<double> rect = new List <double>{ rct.Left, rct.Right, rct.Top, rct.Bottom };
            return rect;
        }
        private void Resize(double left, double right, double top, double bottom)
        {
            PropertyInfo dpiXProperty = typeof(System.Windows.SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpiYProperty = typeof(System.Windows.SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
            int dpiX = (int)dpiXProperty.GetValue(null, null);
            int dpiY = (int)dpiYProperty.GetValue(null, null);
            App.Current.MainWindow.Height = (bottom - top) * 96 / dpiX;
            App.Current.MainWindow.Width = (right - left) * 96 / dpiY;
            App.Current.MainWindow.Left = left * 96 / dpiX;
            App.Current.MainWindow.Top = top * 96 / dpiY;
        }
        /// <summary>
        /// Loads two JSON documents: a position table (AutomationId, Height, Width per entry) and a
        /// localised description file. Paths are relative, so they resolve against the current
        /// working directory.
        /// </summary>
        public static void LocateJson(ref dynamic jsonPositionList, ref dynamic jsonElementList)
        {
            String language = "";
            // get the language file
            if (Environment.Is64BitOperatingSystem)
            {
                // On 64-bit systems the 32-bit registry view is read. A missing key gives null and
                // a missing value gives the empty default; both fall back to "en-US" below.
                language = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Dalrotia\Speedup\General", "UILanguage", "");
            }
            else
            {
                language = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Speedup\General", "UILanguage", "");
            }
            if (String.IsNullOrEmpty(language))
            {
                language = "en-US";
            }
            // select the json dict with element size / location
            String positionPath = "Help/iph_position.json";
            // Unlike the description file, this read has no fallback; an exception here propagates
            // to the constructor, which closes the window.
            String positionJson_text = File.ReadAllText(positionPath);
            jsonPositionList = Newtonsoft.Json.JsonConvert.DeserializeObject(positionJson_text);
            //select the json contains descriptions
            String elementPath = "";
            String[] allFiles = null;
            try
            {
                // Picks any file ending in the language code plus ".json", e.g. "*de-DE.json"; the
                // first match returned is used, and an unreadable directory or no match falls back
                // to the English file.
                allFiles = Directory.GetFiles("Help/", "*" + language +".json");
            }
            catch { }
            if (allFiles == null || allFiles.Length == 0)
            {
                elementPath = "Help/iph_en-US.json";
            }
            else
            {
                elementPath = allFiles[0];
            }
            String elementJson_text = File.ReadAllText(elementPath);
            jsonElementList = Newtonsoft.Json.JsonConvert.DeserializeObject(elementJson_text);
        }
        public void CreateEllipse(List<string> list)
        {
            dynamic jsonPosition = null;
            dynamic jsonElement = null;
            LocateJson(ref jsonPosition, ref jsonElement);
            
            // Lets tooltips stay open for as long as the pointer remains on the marker.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            bool isDrawn = false;
            int helpCount = 0;
            int helpCounted = 0;
            string descNoContent = "";
            // Counts the entries first so the loop below can tell when it is on the last one.
            foreach (dynamic temp in jsonElement["help"])
            {
                helpCount += 1;
            }
            // Each help entry's first child carries "id", "location" and "description". Every
            // visible element whose id matches gets a marker, so an id repeated in the list draws
            // repeated markers at the same spot.
            foreach (var help in jsonElement["help"])
            {
                int[] location = new int[3];
                helpCounted += 1;
                for (int i = 0; i < (int)list.Count; i++)
                {
                    if (help.First["id"] == list[i]) {
                        isDrawn = true;
                        // location[0] is 0 for "right" and 1 otherwise; GetLocation uses it to
                        // anchor at the element's right or left edge.
                        location[0] = help.First["location"] == "right" ? 0 : 1;
                        bool isIdFound = false;
                        foreach (var element in jsonPosition)
                        {
                            if (element["AutomationId"] == help.First["id"])
                            {
                                // The position table's Height and Width are added as vertical and
                                // horizontal offsets to the marker; without a table entry both
                                // stay 0.
                                location[1] = (int)element["Height"];
                                location[2] = (int)element["Width"];
                                DrawEllipce(list[i], location, help.First["description"].ToString());
                                isIdFound = true;
                                break;
                            }
                        }
                        if (!isIdFound)
                        {
                            DrawEllipce(list[i], location, help.First["description"].ToString());
                        }
                    }
                }
                // display help content if needed
                if (help.First["id"] == "NoContent")
                {
                    // record the content description if helper content exist.
                    descNoContent = help.First["description"].ToString();
                }
                // isDrawn is never reset, so this fires at most once, on the last entry and only
                // when no entry matched. location is then all zeros, so no offset applies.
                if (!isDrawn && helpCount <= helpCounted)
                {
                    DrawEllipce("NoContent", location, descNoContent);
                }
            }
        }
        /// <summary>
        /// Draws one 18-unit blue marker plus a 40-unit near-transparent hit target above it; the
        /// hit target carries the tooltip and touch handler.
        /// </summary>
        public void DrawEllipce(string match, int[] position, string descList)
        {
            List<double> rect = GetRect();
            AutomationElement temp = null;
            double left = 0;
            double top = 0;
            if ("NoContent".Equals(match))
            {
                // The "NoContent" marker sits 123 units left of the window's right edge, 70 down;
                // e.g. a 1200 px window at 96 dpi gives left 1077.
                left = rect[1] * 96 / dpiX - rect[0] * 96 / dpiX - 123;
                top =  70;
            } 
            else {
                temp = GetElementFromWindow(handle, match);
                Tuple<double, double, double, double> tuples = GetLocation(temp, rect, position[0]);
                left = tuples.Item1;
                top = tuples.Item2;
            }
            var Converter = new BrushConverter();
            var ellipceFill = (Brush)Converter.ConvertFrom("#2B88F6");
            var ellipceStroke = (Brush)Converter.ConvertFrom("#D5E9FB");
            var tipObj = new ToolTip();
            tipObj = ToolTipDesign(tipObj, descList);
            Ellipse ellipce = new Ellipse();
            ellipce = new Ellipse()
            {
                Stroke = ellipceStroke,
                StrokeThickness = 3,
            };
            ellipce.Height = 18;
            ellipce.Width = 18;
            ellipce.Fill = Brushes.Transparent;
            ellipce.Fill = ellipceFill;
            // The visible marker ends 18 units left of the anchor; position[2] shifts it right and
            // position[1] down.
            Canvas.SetLeft(ellipce, left - 18 + position[2]);
            Canvas.SetTop(ellipce, top + position[1]);

            Ellipse invisibleEllipce = new Ellipse();
            invisibleEllipce = new Ellipse()
            {
                Fill = Brushes.White,
                ToolTip = tipObj,
            };
            // The tooltip hangs off the invisible ellipse but is positioned relative to the
            // visible marker.
            tipObj.PlacementTarget = ellipce;
            invisibleEllipce.Height = 40;
            invisibleEllipce.Width = 40;
            // Kept almost invisible but still filled so it receives mouse and touch input.
            invisibleEllipce.Opacity = 0.01;
            ToolTipService.SetInitialShowDelay(invisibleEllipce, 0);
            invisibleEllipce.TouchUp += new EventHandler<TouchEventArgs>(EllipseClick);
            // With x at left-29 and width 40, its centre matches the 18-unit marker's centre
            // (left-9); vertically the centres are one unit apart.
            Canvas.SetLeft(invisibleEllipce, left - 29 + position[2]);
            Canvas.SetTop(invisibleEllipce, top - 10 + position[1]);
            canvas1.Children.Add(ellipce);
            // Added after the marker so the hit target lies above it in z-order.
            canvas1.Children.Add(invisibleEllipce);
        }
        /// <summary>
        /// Turns both "&lt;br&gt;" and "&lt;br /&gt;" from the description JSON into line breaks
        /// for the TextBlock.
        /// </summary>
        private String AdjustText(string text)
        {
            if (text.Contains("<br>"))
            {
                text = text.Replace("<br>", "\n");
            }
            if (text.Contains("<br />"))
            {
                text = text.Replace("<br />", "\n");
            }
            return text;
        }

        private ToolTip ToolTipDesign(ToolTip tip, string text) 
        {
            var Converter = new BrushConverter();
            var tipBackground = (Brush)Converter.ConvertFrom("#2B88F6");
            string content = AdjustText(text); 
            // MaxWidth 250 with wrapping keeps long descriptions to a narrow column.
            tip.Content = new TextBlock { Text = content, MaxWidth = 250, TextWrapping = TextWrapping.Wrap};
            tip.Background = tipBackground;
            tip.FontFamily = new System.Windows.Media.FontFamily("Kievit light");
            tip.Foreground = System.Windows.Media.Brushes.White;
            tip.FontSize = 16;
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            tip.VerticalOffset = -9;
            tip.HorizontalOffset = 11.5;
            tip.Padding = new Thickness(15, 15, 15, 15);
            tip.BorderBrush = Brushes.Transparent;
            tip.HasDropShadow = true;
            return tip;
        }

        /// <summary>
        /// Subscribed as a touch handler; TouchEventArgs derives from RoutedEventArgs, so this
        /// signature accepts it. On touch, a fresh tooltip with the same text opens at once and
        /// replaces the shape's tooltip.
        /// </summary>
        private void EllipseClick(object sender, RoutedEventArgs e)
        {
            Shape obj = sender as Shape;            
            string text = "";
            string all = "";
            var toolTip = obj.ToolTip as ToolTip;
            // Takes the text from a TextBlock tooltip as built by ToolTipDesign, otherwise the
            // tooltip's string form.
            all = toolTip != null && toolTip.Content is TextBlock ? ((TextBlock)toolTip.Content).Text : Convert.ToString(obj.ToolTip);
            text = all;

            ToolTip tipSingleClick = new ToolTip();
            tipSingleClick = ToolTipDesign(tipSingleClick, text);
            tipSingleClick.PlacementTarget = obj;
            tipSingleClick.IsOpen = true;
            obj.ToolTip = tipSingleClick;
            ToolTipService.SetInitialShowDelay(obj, 0);
            // Closes the touch-opened tooltip after 3 seconds; the timer stops itself on its first
            // tick so it fires only once.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Tick += new EventHandler(
                delegate (object send, EventArgs ev)
                {
                    timer.Stop();
                    if (tipSingleClick.IsOpen)
                    {
                        tipSingleClick.IsOpen = false;
                    }
                }
            );
            timer.Start();
        }
        
        /// <summary>
        /// Converts the element's screen rectangle into units relative to the window's top-left.
        /// Returns (x, top, width, height), where x is the right edge when location is 0, else the
        /// left edge; e.g. right 600, window left 100, dpi 120 gives x 400.
        /// </summary>
        private Tuple<double, double, double, double> GetLocation(AutomationElement LocItem, List<double> pos, int location)
        {
            double left, top, right, bottom, width, height, posX;
            left = LocItem.Current.BoundingRectangle.Left;
            top = LocItem.Current.BoundingRectangle.Top;
            right = LocItem.Current.BoundingRectangle.Right;
            bottom = LocItem.Current.BoundingRectangle.Bottom;
            width = 0;
            height = 0;
            posX = 0;
            left = left * 96 / dpiX - pos[0]  * 96 / dpiX;
            posX = right * 96 / dpiX - pos[0] * 96 / dpiX;
            top = top * 96 / dpiY - pos[2] * 96 / dpiY;
            width = (right * 96 / dpiX - pos[0] * 96 / dpiX) - left;
            height = bottom * 96 / dpiY - pos[2] * 96 / dpiY - top;
            if (location == 0)
            {
                return Tuple.Create(posX, top, width, height);
            }
            return Tuple.Create(left, top, width, height);
        }
        /// <summary>
        /// Pre-order walk of the control view, adding each on-screen element's AutomationId and
        /// recursing into it. Offscreen elements are skipped together with their whole subtree.
        /// Empty ids are added as they are.
        /// </summary>
        public static void GetVisibleElementFromWindow(AutomationElement windowHandle, ref List<string> list)
        {
            AutomationElement element = TreeWalker.ControlViewWalker.GetFirstChild(windowHandle);

            while (element != null)
            {
                var info = element.Current;
                if (info.IsOffscreen)
                {
                    element = TreeWalker.ControlViewWalker.GetNextSibling(element);
                    continue;
                }
                list.Add(element.Current.AutomationId);
                GetVisibleElementFromWindow(element, ref list);
                element = TreeWalker.ControlViewWalker.GetNextSibling(element);
            }
        }
        /// <summary>
        /// Searches each top-level child's subtree in turn, including the child itself. The search
        /// condition ignores case, but only an exact-case match is returned. Lookup errors on one
        /// child are skipped, and null is returned when nothing matches.
        /// </summary>
        public static AutomationElement GetElementFromWindow(AutomationElement windowHandle, string automationID)
        {
            AutomationElement element = TreeWalker.ControlViewWalker.GetFirstChild(windowHandle);

            while (element != null)
            {
                try
                {
                    var targetedElement = element.FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.AutomationIdProperty, automationID, PropertyConditionFlags.IgnoreCase));
                    if (targetedElement != null)
                    {
                        if (targetedElement.Current.AutomationId == automationID)
                        {
                            return targetedElement;
                        } 
                    }

                }
                catch { }
                element = TreeWalker.ControlViewWalker.GetNextSibling(element);
            }
            return element;
        }
    }
}
