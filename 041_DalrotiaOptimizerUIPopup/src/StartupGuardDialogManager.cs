/*
 * Decides whether to show the startup-guard popup and builds it. CreateDialog first calls
 * GetStartupItemsFromCmdLine, which takes a watch file path and a feature flag from the process
 * arguments, reads and deletes that file, and applies its command to StartupGuardChangesCache.
 * Only an ADD command with at least one item lets CreateDialog go on to read the cache and build
 * the dialog. The _isFeatureEnabled field is set during argument parsing and read again when the
 * dialog closes. On close, the shown items are either ignored or marked as shown, and the dialog
 * is released.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Popup
{
    public class StartupGuardDialogManager : DialogManager
    {
        /// <summary>
        /// Reset to false at the start of each GetStartupItemsFromCmdLine call, so it always
        /// reflects the latest parsed arguments when the view model and the Closed handler read it.
        /// </summary>
        private bool _isFeatureEnabled;

        public StartupGuardDialogManager(IUnityContainer container) : 
            base(container)
        {
            PopupType = PopupDialogType.STARTUP_GURAD;
        }

        public override void Initialize()
        {
            
        }

        public override void Uninitialize()
        {
            
        }

        public override PopupDialog CreateDialog()
        {
            // Any exception here, including one thrown while parsing the arguments, is logged and
            // turned into null, so a caller gets null both for a skipped dialog and for a failure.
            try
            {
                // Must run before reading the cache, because it writes the cache and sets
                // _isFeatureEnabled.
                var startupGuardFromCmdLine = GetStartupItemsFromCmdLine();

                if (!startupGuardFromCmdLine)
                {
                    Log.Info(LogModule.STARTUP_GUARD, "StartupGuard dialog is skipped, since only cache is updated");
                    return null;
                }

                var items = StartupGuardChangesCache.Get();
                if (!items.Any())
                {
                    Log.Info(LogModule.STARTUP_GUARD, "StartupGuard dialog is skipped, since changed items have been already shown");
                    return null;
                }

                // The container-controlled lifetime makes each Resolve with this name return one
                // shared view model instance.
                Container.RegisterType<object, StartupGuardWindowViewModel>(typeof (StartupGuardWindowViewModel).Name, new ContainerControlledLifetimeManager());
                
                // InjectionConstructor passes STARTUP_GURAD to PopupDialog's constructor, and the
                // registration is keyed by that enum value's string.
                Container.RegisterType<IShow, PopupDialog>(PopupDialogType.STARTUP_GURAD.ToString(),
                    new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(PopupDialogType.STARTUP_GURAD));

                var dialog = Container.Resolve<PopupDialog>(PopupDialogType.STARTUP_GURAD.ToString());
                var vmStartupGuard = Container.Resolve<StartupGuardWindowViewModel>(typeof(StartupGuardWindowViewModel).Name);
                vmStartupGuard.SetChanges(items, _isFeatureEnabled);

                dialog.Container = Container;
                // The handler keeps the same items list that was given to the view model, so the
                // items that are ignored or marked are exactly the ones displayed.
                dialog.Closed += (sender, args) =>
                                {
                                    if (vmStartupGuard.ActionButtonIsPressed)
                                    {
                                       // For example, a flag argument of "1" opens the
                                       // STARTUP_GUARD page, and "0" opens SCAN.
                                       Utils.ShowMainUi(_isFeatureEnabled ? AppStartPage.STARTUP_GUARD : AppStartPage.SCAN); 
                                    }
                                    

                                    // Items are ignored only when the close button was pressed;
                                    // every other way of closing, including the action button,
                                    // marks them as shown.
                                    if (vmStartupGuard.CloseButtonIsPressed)
                                    {
                                        StartupGuardChangesCache.Ignore(items);
                                    }
                                    else
                                    {
                                        StartupGuardChangesCache.MarkAsShown(items);
                                    }

                                    ReleaseDialog();
                                };

                return dialog;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.STARTUP_GUARD, "Can't create StartupGuardWindow, " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the file's first line parses as ADD and at least one item line
        /// follows; every other outcome returns false.
        /// </summary>
        private bool GetStartupItemsFromCmdLine()
        {
            string watchFile = string.Empty;
            _isFeatureEnabled = false;

            var commandLineArgs = Environment.GetCommandLineArgs();
            // Index 0 is the executable path, and indexes 2 and 3 are read below, so at least four
            // entries are needed.
            if (commandLineArgs.Count() < 4)
            {
                Log.Error(LogModule.UI_POPUP, "Wrong StartupGuardWindow arguments (" + commandLineArgs.Count() + ")");
                return false;
            }
            try
            {
                watchFile = commandLineArgs[2];

                // A non-numeric value throws here, outside the inner catch, so the exception
                // reaches CreateDialog's catch.
                _isFeatureEnabled = Convert.ToUInt32(commandLineArgs[3]) == 1 ? true : false;

                if (!File.Exists(watchFile))
                {
                    Log.Warning(LogModule.UI_POPUP, "Watch file does not exist: " + watchFile);
                    return false;
                }

                try 
                {
                    var lines = File.ReadAllLines(watchFile);

                    // The file is deleted before any of its content is checked, so even a
                    // malformed file is consumed.
                    File.Delete(watchFile);

                    if (!lines.Any())
                    {
                        Log.Error(LogModule.UI_POPUP, "Incorrect number of parameters");
                        return false;
                    }

                    WatchFileCommands command;
                    if (!Enum.TryParse(lines[0], out command))
                    {
                        Log.Warning(LogModule.UI_POPUP, "Cannot parse first line of watch file: " + lines[0]);
                        return false;
                    }

                    // Every line after the first becomes one item; an exception from FromString is
                    // caught below and the method returns false.
                    var items = lines.Skip(1).Select(l => BootWatchItem.FromString(l)).ToList();

                    Log.Info(LogModule.STARTUP_GUARD, $"StartupGuard found: {items.Count} items");

                    Log.Verbose(LogModule.STARTUP_GUARD, "StartupGuard processing command " + command);

                    switch (command)
                    {
                        case WatchFileCommands.ADD:
                            if (items.Count > 0)
                            {
                                StartupGuardChangesCache.Add(items);
                                return true;
                            }
                            // ADD with no items falls through to the final return false.
                            break;
                        case WatchFileCommands.IGNORE:
                            if (items.Count > 0)
                            {
                                StartupGuardChangesCache.Ignore(items);
                            }
                            return false;
                        // Any other parsed command empties the cache.
                        default:
                            StartupGuardChangesCache.Clear();
                            return false;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GENERAL, "Can't get issues parameters, " + e.Message);
                }
            }
            finally
            {
                try
                {
                    // Runs on every exit from the outer try, including the early returns, and
                    // removes the file if the earlier delete never ran or failed.
                    if (File.Exists(watchFile))
                    {
                        File.Delete(watchFile);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GENERAL, "Cannot delete watch file: " + e.Message);
                }
            }
            return false;
        }
    }
}
