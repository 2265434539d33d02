/*
 * Holds the state behind the storage tools page: four selection flags, the tool view shown in
 * Frame, the text that names and describes the chosen tool, and a list of drives. Every tool view
 * and the localization object are resolved from the Unity Container on each access, so Container
 * must be set before they are read. Setting a flag to true switches Frame to that tool's view and
 * calls Update for the dependent names. ExecuteTool checks the same flags in the same order and
 * starts the tools executable with the switch that matches the first flag that is true.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.ViewModels.Storage;
using Microsoft.Practices.Unity;


using System;
using Dalrotia.Optimizer.UI.Styles.Standard.Components;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class StorageViewModel : ViewModel2
    {
        /// <summary>
        /// Starts true so that the analyzer is the tool selected at first, which matches the view
        /// Frame falls back to.
        /// </summary>
        private bool analyzerSelected = true;

        private bool defragmenterSelected;

        private ObservableCollection<DriveInfo> _driveInfos;

        /// <summary>
        /// Resolves Localization again on every read rather than keeping it in a field.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Each tool property resolves a named registration on every access, so what it returns
        /// depends entirely on how the container was set up.
        /// </summary>
        public object defragmenter
        {
            get { return Container.Resolve<object>("Defragmenter"); }
        }

        public object shredder
        {
            get { return Container.Resolve<object>("Shredder"); }
        }

        public object wiper
        {
            get { return Container.Resolve<object>("Wiper"); }
        }

        public object analyzer
        {
            get { return Container.Resolve<object>("Analyzer"); }
        }

        /// <summary>
        /// Filled by Unity property injection when the container builds this instance; ExecuteTool
        /// uses it with no null check.
        /// </summary>
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }


        public ObservableCollection<DriveInfo> DriveInfos
        {
            get { return _driveInfos; }
        }

        /// <summary>
        /// Does no work here, because the container-dependent state can only be built in
        /// OnContainerSet, once Container is set.
        /// </summary>
        public StorageViewModel()
        {
        }

        /// <summary>
        /// Multiplies by 1024 three times, so the value becomes value × 2^30 bytes; for example, 50
        /// becomes 53,687,091,200. Inputs up to 2^34 − 1 fit in a ulong.
        /// </summary>
        private ulong MakeGigabytes(ulong value)
        {
            for (int i = 0; i < 3; ++i)
                value *= 1024;
            return value;
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The result is discarded, so this call matters only for whatever resolving
            // "DrivesList" does in the container.
            Container.Resolve<Object>("DrivesList");
            // The drive list holds three fixed sample entries that are not read from the machine.
            // Each entry is given the same Container, and only C: starts checked.
            _driveInfos = new ObservableCollection<DriveInfo>
                              {
                                  new DriveInfo
                                      {
                                          Container = Container,
                                          Title = Localization.Drive + " C:",
                                          Type = "SSD",
                                          TotalSize = MakeGigabytes(50),
                                          FreeSpace = MakeGigabytes(30),
                                          SmartStatusColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFE8809")),
                                          SmartStatus = Localization.SmartStatusAverage,
                                          IsChecked = true,
                                          FillingProcent = 15
                                      },
                                  new DriveInfo
                                      {
                                          Container = Container,
                                          Title = Localization.Drive + " D:",
                                          Type = "HDD",
                                          TotalSize = MakeGigabytes(450),
                                          FreeSpace = MakeGigabytes(170),
                                          SmartStatusColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD65052")),
                                          SmartStatus = Localization.SmartStatusBad,
                                          IsChecked = false,
                                          FillingProcent = 37
                                      },
                                  new DriveInfo
                                      {
                                          Container = Container,
                                          Title = Localization.Drive + " E:",
                                          Type = "USB",
                                          TotalSize = MakeGigabytes(32),
                                          FreeSpace = MakeGigabytes(10),
                                          SmartStatusColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF49A803")),
                                          SmartStatus = Localization.SmartStatusGood,
                                          IsChecked = false,
                                          FillingProcent = 31
                                      }
                              };


        }

        /// <summary>
        /// Each selection setter follows the same pattern. It stores the flag, switches Frame only
        /// when the flag becomes true, then calls Update for the flag, SelectedTool and
        /// Description. Other flags are not cleared, so several can be true at once.
        /// </summary>
        public bool DefragmenterSelected
        {
            get { return defragmenterSelected; }
            set
            {
                defragmenterSelected = value;
                // Setting the flag to false leaves Frame on whatever view it already shows.
                if (value)
                    Frame = defragmenter;
                this.Update("DefragmenterSelected");
                this.Update("SelectedTool");
                this.Update("Description");
            }
        }

        public bool AnalyzerSelected
        {
            get { return analyzerSelected; }
            set
            {
                analyzerSelected = value;
                if (value)
                    Frame = analyzer;
                this.Update("AnalyzerSelected");
                this.Update("SelectedTool");
                this.Update("Description");
            }
        }

        public bool ShredderSelected
        {
            get { return shredderSelected; }
            set
            {
                shredderSelected = value;
                if (value)
                    Frame = shredder;
                this.Update("ShredderSelected");
                this.Update("SelectedTool");
                this.Update("Description");
            }
        }

        private bool shredderSelected;

        public bool WiperSelected
        {
            get { return wiperSelected; }
            set
            {
                wiperSelected = value;
                if (value)
                    Frame = wiper;
                this.Update("WiperSelected");
                this.Update("SelectedTool");
                this.Update("Description");
            }
        }

        private bool wiperSelected;

        /// <summary>
        /// Null until set or first read; the Frame getter fills it lazily.
        /// </summary>
        private object frame;

        public object Frame
        {
            get
            {
                // On the first read with nothing set, the getter caches the analyzer view. If that
                // resolve returns null, it is tried again on the next read.
                if (frame != null)
                    return frame;
                frame = analyzer;
                return frame;
            }
            set
            {
                frame = value;
                Update("Frame");
                // ShowDrives is updated together with Frame, although its value never changes.
                Update("ShowDrives");
            }
        }

        /// <summary>
        /// Checks the flags in a fixed order: defragmenter, analyzer, shredder, wiper. Because
        /// flags are not exclusive, the earliest true flag wins; for example, with both analyzer
        /// and wiper true this returns the analyzer text. It returns null when no flag is set.
        /// </summary>
        public string SelectedTool
        {
            get
            {
                if (DefragmenterSelected)
                    return Localization.Defragmenter;
                if (AnalyzerSelected)
                    return Localization.Analyzer;
                if (ShredderSelected)
                    return Localization.Shredder;
                if (WiperSelected)
                    return Localization.Wiper;
                return null;
            }
        }

        /// <summary>
        /// Uses the same priority order as SelectedTool, so the name and the description always
        /// refer to the same tool.
        /// </summary>
        public string Description
        {
            get
            {
                if (DefragmenterSelected)
                    return Localization.StorageDefragmenterDescription;
                if (AnalyzerSelected)
                    return Localization.StorageAnalyserDescription;
                if (ShredderSelected)
                    return Localization.StorageShredderDescription;
                if (WiperSelected)
                    return Localization.StorageWiperDescription;
                return null;
            }
        }

        /// <summary>
        /// A constant, so the drive list is shown for every tool.
        /// </summary>
        public bool ShowDrives
        {
            get { return true; }
        }

        public ICommand ExecuteTool
        {
            get
            {
                // GetCommand is given the name "ExecuteTool" together with the action to run.
                return GetCommand("ExecuteTool", () =>
                {
                    // Checks the flags in the same order as SelectedTool, and the early returns
                    // make sure only one tool is launched per execution.
                    if (DefragmenterSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs { Executable = @"Dalrotia.Optimizer.Tools.exe", Parameters = "-Defragmenter" });
                        return;
                    }                    
                    if (AnalyzerSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs {Executable = @"Dalrotia.Optimizer.Tools.exe", Parameters = "-DiskAnalyze"});
                        return;
                    }
                    if (ShredderSelected)
                    {                        
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs { Executable = @"Dalrotia.Optimizer.Tools.exe", Parameters = "-FILEWIPE" });
                        return;
                    }
                    // If no flag is set, the command does nothing.
                    if (WiperSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs { Executable = @"Dalrotia.Optimizer.Tools.exe", Parameters = "-DISKWIPER" });
                    }
                });
            }
        }
    }
}
