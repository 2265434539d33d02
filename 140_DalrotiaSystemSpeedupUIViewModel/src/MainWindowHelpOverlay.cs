/*
 * Draws help-overlay ellipses over the visible controls of the main UI window. StartHelpOverlay
 * finds the window by class and title and reads the system DPI. It then walks the UI Automation
 * tree to collect the AutomationIds of controls that are on screen, and passes them to
 * CreateEllipses. CreateEllipses loads the help and position JSON files, matches each help entry's
 * id against the collected ids, converts each matched control's bounds to 96-DPI units relative to
 * the window, and asks the IHelpOverlay to draw an ellipse. Clicking the overlay removes every
 * ellipse.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Holds state for one overlay run. StartHelpOverlay must fill the fields before CreateEllipses
    /// and GetLocation read them.
    /// </summary>
    public class MainWindowHelpOverlay
    {
        /// <summary>
        /// Native handle of the main window. Set by StartHelpOverlay and reused as the automation
        /// root for every element lookup.
        /// </summary>
        private IntPtr _mainUiWindow;
        private int _dpiX;
        private int _dpiY;
        /// <summary>
        /// AutomationId whose help text box is drawn open. Empty unless this is a first-time start
        /// and the help file's conf section names one.
        /// </summary>
        private string _defaultTextBoxToShow;
        private IHelpOverlay _helpOverlay;
        private bool _isFirstTimeStart;

        public MainWindowHelpOverlay(IUnityContainer container)
        {
            // Resolves the overlay registered under the name "MainWindow", so the container must
            // hold that named registration.
            _helpOverlay = container.Resolve<IHelpOverlay>("MainWindow");
        }


        public void StartHelpOverlay(bool isFirstTimeStart = false)
        {
            // Stored before CreateEllipses runs, because LocateJsonFiles reads it to decide
            // whether a default text box is shown.
            _isFirstTimeStart = isFirstTimeStart;
            List<string> visibleElementsList = new List<string>();

            try
            {
                _mainUiWindow = (IntPtr)GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe", Localization.QuaneTo);

                if (_mainUiWindow == IntPtr.Zero)
                {
                    throw new Exception("Can't find main UI window");
                }

                // Reads the non-public static properties "DpiX" and "Dpi" by reflection. If either
                // is absent, GetValue is called on null, and the catch below logs the resulting
                // exception.
                PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                _dpiX = (int)dpiXProperty.GetValue(null, null);
                _dpiY = (int)dpiYProperty.GetValue(null, null);

                GetVisibleElementsFromWindow(AutomationElement.FromHandle(_mainUiWindow), ref visibleElementsList);
                CreateEllipses(visibleElementsList);

                // Subscribed only after every ellipse has been drawn. Any exception earlier in the
                // try block skips both the drawing and this handler.
                _helpOverlay.HelpOverlayClicked += OnHelpOverlayClicked;
            }
            catch (Exception ex)
            {
                Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Application, "Can't show Help overlay, error: " + ex.Message);
            }
        }

        private void OnHelpOverlayClicked(object sender)
        {
            _helpOverlay.RemoveAllEllipses();
        }

        private bool LocateJsonFiles(ref dynamic jsonPositionList, ref dynamic jsonElementList)
        {
            try
            {
                string currentLanguage = GetCurrentLanguage();
                // An empty culture code falls back to "en-US" when the localized file is searched
                // for.
                if (currentLanguage.Equals(String.Empty))
                {
                    currentLanguage = "en-US";
                }
                //positions don't depend on language
                string positionText = File.ReadAllText((Path.Combine(GlobalDefinitions.HelpDirectory, "iph_position.json")));
                jsonPositionList = JsonConvert.DeserializeObject(positionText);

                //get path to iph.json and make dynamic json object
                string[] filesFound = Directory.GetFiles(GlobalDefinitions.HelpDirectory,
                    "*" + currentLanguage + ".json");

                string jsonHelpPath = "";
                if (filesFound.Length == 0)
                {
                    jsonHelpPath = Path.Combine(GlobalDefinitions.HelpDirectory, "iph_en-US.json");
                }
                else
                {
                    jsonHelpPath = filesFound[0];
                }

                string elementText = File.ReadAllText(jsonHelpPath);
                jsonElementList = JsonConvert.DeserializeObject(elementText);

            }

            catch (Exception ex)
            {
                Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Application, "Can't locate help, error: " + ex.Message);
                // Rethrown after logging so that CreateEllipses can stop and return false.
                throw ex;
            }

            // Any failure reading conf.defaultTextBoxToShow leaves the default empty, so the
            // overlay still draws with no text box open. A missing conf section is one such
            // failure.
            try
            {
                _defaultTextBoxToShow = _isFirstTimeStart ? jsonElementList.conf.defaultTextBoxToShow : string.Empty;
            }
            catch
            {
                _defaultTextBoxToShow = string.Empty;
            }


            // Reached only when both files were read, so the result is always true. Failures
            // surface as exceptions.
            return true;
        }

        /// <summary>
        /// The list may contain empty or repeated AutomationIds. A help entry matching an id that
        /// appears twice is drawn once per occurrence.
        /// </summary>
        private bool CreateEllipses(List<string> listOfElementNames)
        {
            // GetLocation reads index 0 as the window's left edge and index 2 as its top edge.
            List<double> mainWindowPosition = _helpOverlay.GetPositionOfMainWindow();

            dynamic jsonPositionList = null;
            dynamic jsonElementList = null;

            try
            {
                LocateJsonFiles(ref jsonPositionList, ref jsonElementList);
            }
            catch
            {
                return false;
            }
            bool hasAutomationId = false;
            int numberOfTips = 0;
            int numberOfVisibleElements = 0;
            string noContentMessage = "";

            // The first pass only counts the entries, so the second pass can recognise the last
            // tip.
            foreach (var help in jsonElementList["help"])
            {
                numberOfTips++;
            }
            foreach (var help in jsonElementList["help"])
            {
                numberOfVisibleElements++;
                // Holds three values: index 0 is the side (0 for "right", 1 otherwise), index 1
                // the height, and index 2 the width. The sizes stay 0 when no position entry
                // matches.
                int[] location = new int[3];

                for (int i = 0; i < listOfElementNames.Count; i++)
                {
                    // Each help entry carries its id, location and description in its first child
                    // token.
                    if (help.First["id"] == listOfElementNames[i])
                    {
                        hasAutomationId = true;
                        bool isPositionFound = false;

                        bool isHelpTextBoxShown = _defaultTextBoxToShow == listOfElementNames[i];

                        location[0] = help.First["location"] == "right" ? 0 : 1;

                        // Looks for a position entry with the same AutomationId. The first match
                        // supplies the ellipse's height and width.
                        foreach (var helpVisual in jsonPositionList)
                        {
                            if (helpVisual["AutomationId"] == help.First["id"])
                            {
                                isPositionFound = true;
                                location[1] = (int)helpVisual["Height"];
                                location[2] = (int)helpVisual["Width"];

                                AutomationElement identifiedElement = GetElementFromWindow(AutomationElement.FromHandle(_mainUiWindow), listOfElementNames[i]);
                                Tuple<double, double, double, double> pos = GetLocation(identifiedElement, mainWindowPosition, location[0]);
                                _helpOverlay.DrawEllipse(listOfElementNames[i], pos, location, help.First["description"].ToString(), isHelpTextBoxShown);
                                break;
                            }
                        }

                        // Without a position entry, the ellipse is still drawn, but with height
                        // and width of 0.
                        if (!isPositionFound)
                        {
                            AutomationElement identifiedElement = GetElementFromWindow(AutomationElement.FromHandle(_mainUiWindow), listOfElementNames[i]);
                            Tuple<double, double, double, double> pos = GetLocation(identifiedElement, mainWindowPosition, location[0]);
                            _helpOverlay.DrawEllipse(listOfElementNames[i], pos, location, help.First["description"].ToString(), isHelpTextBoxShown);
                        }
                    }
                }

                // The "NoContent" entry supplies the fallback text. The fallback is drawn after
                // the last tip, so the message has been read by then if the entry exists.
                if (help.First["id"] == "NoContent")
                {
                    noContentMessage = help.First["description"].ToString();
                }

                // hasAutomationId is never reset between tips. The "NoContent" fallback is drawn
                // once, at the last tip, and only when no tip has matched. numberOfVisibleElements
                // counts tips, not elements.
                if (!hasAutomationId && numberOfVisibleElements == numberOfTips)
                {
                    _helpOverlay.DrawEllipse("NoContent", null, location, noContentMessage, false);
                }
            }

            return true;
        }

        /// <summary>
        /// Converts device pixels to 96-DPI units relative to the window origin. Example: with
        /// _dpiX 144, a control left of 300 and a window left of 150, posLeft is 200 - 100 = 100. A
        /// control right of 450 gives returnLocationX 300 - 100 = 200 and returnWidth 100.
        /// </summary>
        private Tuple<double, double, double, double> GetLocation(AutomationElement LocItem, List<double> pos, int location)
        {
            // A null LocItem, from a failed lookup, throws here. The exception reaches
            // StartHelpOverlay's catch.
            double posLeft = LocItem.Current.BoundingRectangle.Left;
            double posTop = LocItem.Current.BoundingRectangle.Top;
            double posRight = LocItem.Current.BoundingRectangle.Right;
            double posBottom = LocItem.Current.BoundingRectangle.Bottom;
            double returnWidth = 0;
            double returnHeight = 0;
            double returnLocationX = 0;

            posLeft = posLeft * 96 / _dpiX - pos[0] * 96 / _dpiX;
            returnLocationX = posRight * 96 / _dpiX - pos[0] * 96 / _dpiX;

            posTop = posTop * 96 / _dpiY - pos[2] * 96 / _dpiY;

            // posLeft is already window-relative here, so subtracting it yields the control's
            // width. returnHeight is derived the same way.
            returnWidth = posRight * 96 / _dpiX - pos[0] * 96 / _dpiX - posLeft;
            returnHeight = posBottom * 96 / _dpiY - pos[2] * 96 / _dpiY - posTop;

            // Side 0 ("right") anchors the ellipse at the control's right edge. Any other side
            // anchors it at the left edge.
            if (location == 0)
            {
                return Tuple.Create(returnLocationX, posTop,
                    returnWidth, returnHeight);
            }
            else
            {
                return Tuple.Create(posLeft, posTop,
                    returnWidth, returnHeight);
            }

        }

        /// <summary>
        /// Walks the control view depth-first in pre-order. An offscreen element is skipped
        /// together with its whole subtree, so hidden pages contribute no ids.
        /// </summary>
        private void GetVisibleElementsFromWindow(AutomationElement windowHandle, ref List<string> listOfVisibleElements)
        {
            AutomationElement parentWindow = TreeWalker.ControlViewWalker.GetFirstChild(windowHandle);

            while (parentWindow != null)
            {
                if (!parentWindow.Current.IsOffscreen)
                {
                    // The id is added even when it is empty.
                    listOfVisibleElements.Add(parentWindow.Current.AutomationId);
                    GetVisibleElementsFromWindow(parentWindow, ref listOfVisibleElements);
                    parentWindow = TreeWalker.ControlViewWalker.GetNextSibling(parentWindow);
                }
                else
                {
                    parentWindow = TreeWalker.ControlViewWalker.GetNextSibling(parentWindow);
                }

            }
        }

        /// <summary>
        /// Searches the subtree of each top-level child in turn. The search ignores case, and the
        /// match is then confirmed with an exact, case-sensitive comparison.
        /// </summary>
        private AutomationElement GetElementFromWindow(AutomationElement windowHandle, string automationID)
        {
            AutomationElement parentWindow = TreeWalker.ControlViewWalker.GetFirstChild(windowHandle);

            while (parentWindow != null)
            {
                try
                {
                    AutomationElement child = parentWindow.FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.AutomationIdProperty, automationID, PropertyConditionFlags.IgnoreCase));

                    // If the first case-insensitive match differs in case, this child is skipped.
                    // The search then moves on to the next sibling.
                    if (child != null && child.Current.AutomationId == automationID)
                    {
                        return child;
                    }


                }
                catch
                {
                    //just continue
                }
                parentWindow = TreeWalker.ControlViewWalker.GetNextSibling(parentWindow);

            }

            // The loop ends only when parentWindow is null, so reaching here returns null.
            return parentWindow;
        }

        private static string GetCurrentLanguage()
        {
            // An empty culture code is allowed here, because LocateJsonFiles replaces it with
            // "en-US".
            return Language.GetCurrentLanguage().CultureCode;
        }


    }
}
