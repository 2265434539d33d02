/*
 * Finds a process's top-level window among the desktop's child UI Automation elements, matching
 * the owning process name without regard to case and taking the first match. GetWindowHandle scans
 * Window elements once a second for up to 30 seconds and returns the element, or null.
 * GetWindowPtr makes one scan over Window and Pane elements and returns the native handle, or
 * IntPtr.Zero. The two methods share no state.
 */
using System;
using System.Windows.Automation;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Threading;

namespace Automation.Libs.Core
{
    public class CoreUI
    {
        public static AutomationElement GetWindowHandle(string processName)
        {
            AutomationElement returnValue = null;
            // The deadline is based on local wall-clock time.
            DateTime endTime = DateTime.Now.AddSeconds(30);

            while (DateTime.Now <= endTime)
            {
                try
                {
                    Process[] processes = Process.GetProcessesByName(processName);
                    // The method returns null at once if no process has this name, rather than
                    // waiting for one to start.
                    if (processes.Length == 0)
                        break;
                    AutomationElementCollection windows = (AutomationElementCollection)AutomationElement.RootElement.FindAll(
                                    TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window)
                                    );
                    if (windows.Count != 0)
                    {
                        foreach (AutomationElement window in windows)
                        {
                            // Any exception here, such as the window's process having exited, is
                            // caught below and ends the search with null.
                            if (Process.GetProcessById(window.Current.ProcessId).ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                            {
                                returnValue = window;
                                break;
                            }
                        }
                    }
                    if (returnValue != null)
                        break;
                    // With a one-second pause between scans, the method makes about 30 attempts
                    // before giving up.
                    Thread.Sleep(1000);
                }
                catch (Exception) { break; }
            }

            return returnValue;
        }

        public static IntPtr GetWindowPtr(string processName)
        {
            IntPtr returnValue = IntPtr.Zero;
            try
            {
                // Panes also count, so a top-level pane can match as well as a window.
                System.Windows.Automation.Condition controlTypeCondition = new OrCondition(
                                                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window),
                                                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Pane)
                                                );
                AutomationElementCollection windows = AutomationElement.RootElement.FindAll(
                                TreeScope.Children, controlTypeCondition
                                );
                if (windows.Count != 0)
                {
                    foreach (AutomationElement window in windows)
                    {
                        AutomationElement.AutomationElementInformation info = window.Current;
                        if (Process.GetProcessById(info.ProcessId).ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                        {
                            // NativeWindowHandle is an int that is cast to IntPtr. It is 0 for an
                            // element without a native window.
                            returnValue = (IntPtr)window.Current.NativeWindowHandle;
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
            return returnValue;
        }
    }
}
