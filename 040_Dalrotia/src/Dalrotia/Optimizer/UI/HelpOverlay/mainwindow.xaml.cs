/*
 * Draws a help overlay on top of the application's main window. It finds that window by class and
 * title, collects the automation ids of its on-screen controls, and places a dot beside each
 * control that has an entry in the language's help JSON. Help texts come from a per-language
 * iph_*.json file, and iph_position.json supplies per-id pixel offsets. Dots are placed from UI
 * Automation bounding rectangles in screen pixels, converted to device-independent units with the
 * system DPI read at construction. If no help entry matches a visible control, a single fallback
 * dot shows the NoContent text; the overlay closes once it loses activation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Common;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Windows.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.HelpOverlay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handle of the main UI window. Every position is measured relative to this window, and
        /// the automation tree is walked from it.
        /// </summary>
        private IntPtr _mainUiWindow;
        /// <summary>
        /// System DPI from reflection, used as the divisor when converting screen pixels to WPF
        /// units: a value of 144 turns 1500 px into 1000 units.
        /// </summary>
        private int _dpiX;
        private int _dpiY;
        /// <summary>
        /// Folder named Help beside the executing assembly. Both JSON files are read from it.
        /// </summary>
        private readonly string HelpDir;

        public MainWindow()
        {
            Log.Init("Optimizer", "Optimizer", true);
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;

            // GetDirectoryName can return null; the next line then falls back to a relative "Help"
            // folder.
            HelpDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            HelpDir = HelpDir != null ? System.IO.Path.Combine(HelpDir, "Help") : "Help";

            List<string> list = new List<string>();
            ShowInTaskbar = false;

            try
            {
                InitializeComponent();
                // The constructor cannot continue without the main window handle, because both the
                // element list and all positions derive from it.
                _mainUiWindow = (IntPtr)GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.Optimizer.UI.Application.exe", Dalrotia.Optimizer.UI.Resources.Text.Localization.QuaneTo);
                if(_mainUiWindow==(IntPtr) 0)
                {
                    throw new Exception("Can't find main UI window");
                }

                // These are non-public static properties of SystemParameters, read by reflection.
                // The X value is taken from DpiX and the Y value from Dpi.
                var fieldInfoDpiX = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                var fieldInfoDpiY = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                _dpiX = (int)fieldInfoDpiX.GetValue(null, null);
                _dpiY = (int)fieldInfoDpiY.GetValue(null, null);


                // Only controls reported as on screen end up in the list, so help dots are drawn
                // only for controls the user can currently see.
                GetVisibleElementFromWindow(AutomationElement.FromHandle(_mainUiWindow), ref list);

                // Any exception thrown while finding the window, reading the DPI or drawing is
                // caught below, logged, and the overlay closes instead of showing.
                if (!CreateEllipse(list))
                {
                    // Help file hasn't been found
                    this.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.MODULE_INTERFACE, "Can't show Help overlay, error: " + e.Message);
                this.Close();
            }
        }

        /// <summary>
        /// Logs the exception with its stack trace and writes an error report. Marking it handled
        /// keeps the process running instead of letting WPF terminate it.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            Log.Fatal(LogModule.MODULE_MAIN_INTERFACE, "App_DispatcherUnhandledException: " + args.Exception.Message + "\n" + args.Exception.StackTrace);
            GlobalFunctions.CreateErrorReport(args.Exception);
            args.Handled = true;
        }

        /// <summary>
        /// Clicking anywhere outside the overlay deactivates it, which dismisses the whole help
        /// view.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Close();
        }

        /// <summary>
        /// Reads the main window's screen rectangle and resizes this overlay to cover it. Returns
        /// the edges in the order Left, Right, Top, Bottom. Every DrawEllipse call goes through
        /// here, so the overlay is re-aligned before each dot is placed.
        /// </summary>
        private List<double> GetRect()
        {
            WinApi32Window.Rect newRect = new WinApi32Window.Rect();
            WinApi32Window.GetWindowRect((IntPtr)_mainUiWindow, ref newRect);
            Resize(newRect.Left, newRect.Right, newRect.Top, newRect.Bottom);
            List<double> list = new List<double>{newRect.Left, newRect.Right, newRect.Top, newRect.Bottom};
            return list;
        }

        /// <summary>
        /// Converts the pixel rectangle into WPF units by scaling with 96/DPI. At 144 DPI, a window
        /// 1500 px wide at left 300 becomes 1000 units wide at left 200.
        /// </summary>
        private void Resize(double left, double right, double top, double bottom)
        {
            // IQZ-44766/44784, some PCs using high DPI, the position isn't right
            Application.Current.MainWindow.Height = (bottom - top) * 96 / _dpiX;
            Application.Current.MainWindow.Width = (right - left) * 96 / _dpiY;
            Application.Current.MainWindow.Left = left * 96 / _dpiX;
            Application.Current.MainWindow.Top = top * 96 / _dpiY;
        }

        /// <summary>
        /// Loads the position file and the help-text file into dynamic JSON objects through the ref
        /// parameters. Returns false after logging if any read or parse fails, and the caller then
        /// closes the overlay. The language comes from the UILanguage registry value, under the
        /// Wow6432Node key on a 64-bit OS, and defaults to en-US when that value is empty.
        /// </summary>
        public bool LocateJson(ref dynamic jsonPositionList, ref dynamic jsonElementList)
        {
            try
            {
                string language = "";
                if (Environment.Is64BitOperatingSystem)
                {
                    language = (string)(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Dalrotia\Optimizer\General", "UILanguage", ""));
                }
                else
                {
                    language = (string)(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Optimizer\General", "UILanguage", ""));
                }

                if (string.IsNullOrEmpty(language))
                {
                    language = "en-US";
                }

                var json = System.IO.File.ReadAllText(System.IO.Path.Combine(HelpDir, "iph_position.json"));
                jsonPositionList = JsonConvert.DeserializeObject(json);

                // prevent bug (e.g. en-US PC but using zh-cn files)
                string match = "";
                string[] files = null;
                try
                {
                    // The pattern "*" + language + ".json" picks the file whose name ends with the
                    // language tag, so en-US selects iph_en-US.json. Characters in the tag that
                    // are not allowed in a search pattern make GetFiles throw, and the empty catch
                    // then leaves files null.
                    files = Directory.GetFiles(HelpDir, "*" + language + ".json");
                }
                catch
                {
                    // if language is invalid, there will be an exception
                }
                // The English file is the fallback when no file exists for the language. Only the
                // first match is used if several names share the suffix.
                if (files == null || files.Length == 0)
                {
                    // use en file
                    match = System.IO.Path.Combine(HelpDir, "iph_en-US.json");
                }
                else
                {
                    match = files[0];
                }
                var json3 = File.ReadAllText(match);
                jsonElementList = JsonConvert.DeserializeObject(json3);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.MODULE_INTERFACE, "Can't locate help, error: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the help entries and draws one dot for each occurrence of a matching id in the
        /// visible-control list, so an id collected twice gets two dots. Returns false only when
        /// the JSON could not be loaded; otherwise it returns true, even when nothing was drawn.
        /// </summary>
        public bool CreateEllipse(List<string> list)
        {
            dynamic jsonPositionList = null;
            dynamic jsonElementList = null;

            if (!LocateJson(ref jsonPositionList, ref jsonElementList))
            {
                return false;
            }

            // Keeps tooltips open for Int32.MaxValue milliseconds, so help text stays visible
            // while the pointer rests on a dot.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));

            bool isMatch = false;
            int counterHelp = 0;
            int counterJsonElement = 0;
            string noHelpContent = "";

            // Counts the entries first so the loop below can tell when it reaches the last one.
            foreach (dynamic helpCell in jsonElementList["help"])
            {
                counterHelp++;
            }

            foreach (dynamic cell in jsonElementList["help"])
            {
                // Index 0 holds the side (0 anchors to the control's right edge, 1 to its left),
                // index 1 the vertical offset, and index 2 the horizontal offset. The offsets stay
                // 0 when the position file has no entry for the id.
                int[] arrayJsonElementPosition = new int[3];
                counterJsonElement++;
                for (int i=0; i < list.Count; i++)
                {
                    // The first child token of each help entry carries its id, location and
                    // description.
                    if (cell.First["id"] == list[i])
                    {

                        // isMatch is never reset, so once any entry has matched a visible control,
                        // the NoContent fallback below is suppressed for the rest of the loop.
                        isMatch = true;
                        if (cell.First["location"] == "right")
                            arrayJsonElementPosition[0] = 0;
                        else
                            arrayJsonElementPosition[0] = 1;

                        bool isToolTps=false;
                        foreach (dynamic helpCell in jsonPositionList)
                        {
                            if (helpCell["AutomationId"] == cell.First["id"])
                            {
                                // The position file's Height and Width values are used as pixel
                                // offsets added to the dot's top and left, not as sizes.
                                arrayJsonElementPosition[1] = (int)helpCell["Height"];
                                arrayJsonElementPosition[2] = (int)helpCell["Width"];
                                DrawEllipse(list[i], arrayJsonElementPosition, cell.First["description"].ToString());
                                isToolTps = true;
                                break;
                            }
                        }

                        if (!isToolTps)
                        {
                            DrawEllipse(list[i], arrayJsonElementPosition, cell.First["description"].ToString());
                        }
                    }
                }

                // Help of NoContent
                if (cell.First["id"]=="NoContent")
                {
                    // The NoContent check runs before the fallback check in the same iteration, so
                    // the text is already available even when the NoContent entry is the last one.
                    noHelpContent = cell.First["description"].ToString();
                }

                if (!isMatch)
                {
                    // The fallback is drawn once, on the last entry. With 3 entries and no match,
                    // counterJsonElement reaches 3 on the third pass, equals counterHelp, and the
                    // NoContent dot is drawn.
                    if (counterHelp == counterJsonElement)
                    {
                        DrawEllipse("NoContent", arrayJsonElementPosition, noHelpContent);
                    }
                }

            }


            return true;

        }


        
        /// <summary>
        /// Places one help marker on canvas1. match is either an automation id or "NoContent",
        /// position is the side/offset array built in CreateEllipse, and descList is the tooltip
        /// text.
        /// </summary>
        private void DrawEllipse(string match, int[] position, string descList)
        {
            List<double> listOfFormRects = GetRect();
            double leftLocation = 0;
            double topLocation = 0;

            if (match == "NoContent")
            {
                // Get this for screens with high dpi
                leftLocation = listOfFormRects[1] * 96 / _dpiX - listOfFormRects[0] * 96 / _dpiX - 123;

                string[] arguments = Environment.GetCommandLineArgs();
                if (arguments.Length > 1)
                {
                    // When the first command-line argument equals the QuaneTo product name, the
                    // fallback dot moves a further 82 units to the left.
                    if(arguments[1].Equals(LicenseProduct.QuaneTo.ToString()))
                    {
                        leftLocation -= 82;
                    }
                }

                topLocation = 70;
            }
            else
            {
                // GetLocation picks the control's right or left edge by position[0] and returns
                // coordinates relative to the main window's top-left corner.
                AutomationElement LocItem = GetElementFromWindow(AutomationElement.FromHandle(_mainUiWindow), match);
                var location = GetLocation(LocItem, listOfFormRects, position[0]);
                leftLocation = location.Item1;
                topLocation = location.Item2;
            }

            BrushConverter bc = new BrushConverter();
            Brush EllipseStrokeColor = (Brush)bc.ConvertFrom("#2B88F6");
            Brush EllipseFillColor = (Brush)bc.ConvertFrom("#D5E9FB");


            ToolTip tip = new ToolTip();
            tip = ToolTipDesign(tip, descList);

            // The 18×18 dot is the visible marker. Its left is set 18 units before the anchor x,
            // so its right edge lines up with the anchor.
            Ellipse myEllipse = new Ellipse();
            myEllipse = new Ellipse
            {
                Stroke = EllipseFillColor,
                StrokeThickness = 3
            };
            myEllipse.Height = 18;
            myEllipse.Width = 18;
            myEllipse.Fill = Brushes.Transparent;
            myEllipse.Fill = EllipseStrokeColor;

            Canvas.SetLeft(myEllipse, leftLocation - 18+ position[2]);
            Canvas.SetTop(myEllipse, topLocation + position[1]);

            // The 40×40 nearly transparent circle is the hit area that owns the tooltip. At
            // Opacity 0.01 it stays invisible but still receives mouse and touch input.
            Ellipse bigEllipse = new Ellipse();
            bigEllipse = new Ellipse
            {
                Fill = Brushes.White,
                ToolTip = tip
            };
            // The tooltip belongs to the hit area but is placed relative to the visible dot, so it
            // opens under the dot.
            tip.PlacementTarget = myEllipse;
            bigEllipse.Height = 40;
            bigEllipse.Width = 40;
            bigEllipse.Opacity = 0.01;
            ToolTipService.SetInitialShowDelay(bigEllipse, 0);
            bigEllipse.TouchUp += EllipseClick;

            // These offsets centre the hit area on the dot. Horizontally, left - 29 + 20 = left -
            // 9, which is the dot's centre at left - 18 + 9. Vertically, top - 10 + 20 = top + 10,
            // one unit below the dot's centre at top + 9.
            Canvas.SetLeft(bigEllipse, leftLocation - 29 + position[2]);
            Canvas.SetTop(bigEllipse, topLocation - 10 + position[1]);
            // The dot is added before the hit area, so the hit area lies on top and receives the
            // input.
            canvas1.Children.Add(myEllipse);
            canvas1.Children.Add(bigEllipse);

        }

        private string AdjustText(string text)
        {
            // Help texts mark line breaks with <br> or <br />. Both become newline characters for
            // the TextBlock.
            return text.Replace("<br>", "\n").Replace("<br />", "\n");
        }

        /// <summary>
        /// Applies the shared tooltip style to tip and returns it. MaxWidth 250 with wrapping keeps
        /// long help texts in a narrow column, and the offsets nudge the bubble next to the dot.
        /// </summary>
        private ToolTip ToolTipDesign(ToolTip tip, string text)
        {
            BrushConverter bc = new BrushConverter();
            Brush EllipseStrokeColor = (Brush)bc.ConvertFrom("#2B88F6");
            tip.Content = new TextBlock
            {
                Text = AdjustText(text),
                MaxWidth = 250,
                TextWrapping = TextWrapping.Wrap
            };
            tip.Background = EllipseStrokeColor;
            tip.FontFamily = new FontFamily("Kievit light");
            tip.Foreground = Brushes.White;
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
        /// TouchUp handler for the hit area. Touch does not trigger hover tooltips, so the handler
        /// opens a fresh tooltip with the same text immediately and closes it after 3 seconds.
        /// </summary>
        private void EllipseClick(object sender, RoutedEventArgs e)
        {
            var shape = sender as Shape;
            string textCurrent = "";
            string textMessy = "";
            var isToolTip = ToolTipService.GetToolTip(shape);
            ToolTip toolTip = new ToolTip();
            if (isToolTip is ToolTip)
            {
                toolTip = (ToolTip)isToolTip;
                // Takes the text from the TextBlock that ToolTipDesign set as content; any other
                // content is converted to a string. If the shape has no ToolTip, the text stays
                // empty.
                textMessy = toolTip.Content is TextBlock ? ((TextBlock)toolTip.Content).Text : Convert.ToString(toolTip.Content);
                // The tooltip's text block holds the plain text.
                textCurrent = textMessy;
            }

            ToolTip tip = new ToolTip();
            tip= ToolTipDesign(tip, textCurrent);

            tip.PlacementTarget = shape;
            tip.IsOpen = true;
            // The new tooltip replaces the shape's old one, so later hovers also show this
            // instance.
            shape.ToolTip = tip;
            ToolTipService.SetInitialShowDelay(shape, 0);

            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(3);
            // The timer stops itself on its first tick, so it closes the tooltip only once.
            timer.Tick += delegate (object send, EventArgs ev)
            {
                timer.Stop();
                if (tip.IsOpen) tip.IsOpen = false;
            };
            timer.Start();
        }

        /// <summary>
        /// Converts the element's screen bounding rectangle into window-relative WPF units. Returns
        /// (x, top, width, height), where x is the right edge when location is 0 and the left edge
        /// otherwise. At 96 DPI, with the window at left 300 and the element's right edge at 900,
        /// the right-edge x is 600. DrawEllipse uses only the first two values.
        /// </summary>
        private Tuple<double, double, double, double> GetLocation(AutomationElement LocItem, List<double> pos, int location)
        {
            double xLeft = LocItem.Current.BoundingRectangle.Left;
            double yTop = LocItem.Current.BoundingRectangle.Top;
            double xRight = LocItem.Current.BoundingRectangle.Right;
            double yBottom = LocItem.Current.BoundingRectangle.Bottom;
            double rightCornerShift = 0.0;
            double width = 0.0;
            double height = 0.0;
            //Get this for screens with high dpi
            xLeft = xLeft * 96 / _dpiX - pos[0] * 96 / _dpiX;
            rightCornerShift = xRight * 96 / _dpiX - pos[0] * 96 / _dpiX;
            // pos: original mainwindow position
            yTop = yTop * 96 / _dpiY - pos[2] * 96 / _dpiY;
            // xLeft has already been converted here, so subtracting it from the converted right
            // edge gives the width in the same units.
            width = xRight * 96 / _dpiX - pos[0] * 96 / _dpiX - xLeft;
            height = yBottom * 96 / _dpiY - pos[2] * 96 / _dpiY - yTop;

            if (location == 0)
            {
                return Tuple.Create(rightCornerShift, yTop, width, height);
            }
            return Tuple.Create(xLeft, yTop, width, height);
        }

        /// <summary>
        /// Walks the control view depth-first and appends the AutomationId of every element not
        /// marked offscreen. Children of an offscreen element are never visited, and empty or
        /// repeated ids are added as they are.
        /// </summary>
        public static void GetVisibleElementFromWindow(AutomationElement windowHandle, ref List<string> list)
        {
            //Walk through the tree, collect the automation ids of the visible controls.
            var current = TreeWalker.ControlViewWalker.GetFirstChild(windowHandle);
            while (current != null)
            {
                AutomationElement.AutomationElementInformation cur = current.Current;
                if (!cur.IsOffscreen)
                {
                    list.Add(current.Current.AutomationId);
                    GetVisibleElementFromWindow(current, ref list);
                    current = TreeWalker.ControlViewWalker.GetNextSibling(current);
                }
                else
                {
                    current = TreeWalker.ControlViewWalker.GetNextSibling(current);
                }
            }
        }

        /// <summary>
        /// Searches each top-level child's subtree with a case-insensitive id condition, but
        /// returns a hit only when its id matches exactly. Exceptions from one subtree are
        /// swallowed and the search moves on to the next sibling.
        /// </summary>
        public static AutomationElement GetElementFromWindow(AutomationElement windowHandle, string automationID)
        {
            var current = TreeWalker.ControlViewWalker.GetFirstChild(windowHandle);
            while (current != null)
            {
                try
                {
                    AutomationElement has = current.FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.AutomationIdProperty, automationID, PropertyConditionFlags.IgnoreCase));
                    if (has != null)
                    {
                        if (has.Current.AutomationId == automationID)
                        {
                            return has;
                        }
                    }
                }
                catch
                {
                }

                current = TreeWalker.ControlViewWalker.GetNextSibling(current);
            }
            // The loop ends only when current is null, so null is returned when no exact match is
            // found.
            return current;
        }
    }
}
