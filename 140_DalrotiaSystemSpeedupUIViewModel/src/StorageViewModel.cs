/*
 * Backs a storage screen with four tools (defragmenter, analyzer, shredder, wiper) and a list of
 * drives. Each tool's view is resolved by name from the container, and setting a tool's Selected
 * flag to true shows that view through Frame and raises notifications for SelectedTool and
 * Description. SelectedTool, Description and the ExecuteTool command all check the flags in the
 * same fixed order: defragmenter, analyzer, shredder, wiper. The drive list is a fixed set of
 * three entries built in OnContainerSet. ExecuteTool launches a tools executable through
 * UtilsService.ExecuteAsAdmin with a parameter naming the chosen tool.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Storage;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class StorageViewModel : ViewModel2
    {
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// Resolves the "Defragmenter" view from the container on every read; this class keeps no
        /// copy, and shredder, wiper and analyzer do the same with their own names.
        /// </summary>
        public object defragmenter
        {
            get
            {
                return Container.Resolve<object>("Defragmenter");
            }
        }

        public object shredder
        {
            get
            {
                return Container.Resolve<object>("Shredder");
            }
        }

        public object wiper
        {
            get
            {
                return Container.Resolve<object>("Wiper");
            }
        }

        public object analyzer
        {
            get
            {
                return Container.Resolve<object>("Analyzer");
            }
        }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        /// <summary>
        /// Built in OnContainerSet; it stays null until then.
        /// </summary>
        private ObservableCollection<DriveInfo> _driveInfos;
        public ObservableCollection<DriveInfo> DriveInfos
        {
            get
            {
                return _driveInfos;
            }
        }

        /// <summary>
        /// Starts true, matching the Frame getter, which shows the analyzer view when no frame has
        /// been set.
        /// </summary>
        private bool analyzerSelected = true;



        public StorageViewModel() : base()
        {
            
        }

        /// <summary>
        /// Multiplies by 1024 three times, giving value × 1,073,741,824; for example, 50 becomes
        /// 53,687,091,200. The ulong multiply is unchecked by default, so inputs above
        /// 17,179,869,183 would wrap around.
        /// </summary>
        ulong MakeGigabytes(ulong value)
        {
            for (int i = 0; i < 3; i++)
            {
                value *= 1024;
            }
            return value;
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            Container.Resolve<object>("DrivesList");

            // Three drive entries with literal sizes, types, SMART text and colours.
            // FillingProcent is given directly and is not computed from TotalSize and FreeSpace.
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
                    FillingProcent= 15,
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
                    FillingProcent= 37,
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
                    FillingProcent = 31,
                },
            };
        }

        private bool defragmenterSelected;

        /// <summary>
        /// Setting true switches Frame to the defragmenter view, while setting false leaves Frame
        /// as it is. The setter never clears the other tools' flags; SelectedTool and Description
        /// pick a tool by their own order.
        /// </summary>
        public bool DefragmenterSelected
        {
            get
            {
                return defragmenterSelected;
            }
            set
            {
                defragmenterSelected = value;
                if (value)
                {
                    Frame = defragmenter;
                }
                Update("DefragmenterSelected");
                Update("SelectedTool");
                Update("Description");
            }
        }

        /// <summary>
        /// Same as DefragmenterSelected but for the analyzer. Because this flag starts true,
        /// selecting the shredder or wiper still leaves SelectedTool reporting the analyzer until
        /// this flag is set false.
        /// </summary>
        public bool AnalyzerSelected
        {
            get
            {
                return analyzerSelected;
            }
            set
            {
                analyzerSelected = value;
                if (value)
                {
                    Frame = analyzer;
                }
                Update("AnalyzerSelected");
                Update("SelectedTool");
                Update("Description");
            }
        }

        private bool shredderSelected;

        /// <summary>
        /// Switches Frame to the shredder view when set true and refreshes the dependent names.
        /// </summary>
        public bool ShredderSelected
        {
            get
            {
                return shredderSelected;
            }
            set
            {
                shredderSelected = value;
                if (value)
                {
                    Frame = shredder;
                }
                Update("ShredderSelected");
                Update("SelectedTool");
                Update("Description");
            }
        }

        private bool wiperSelected;

        /// <summary>
        /// Switches Frame to the wiper view when set true and refreshes the dependent names.
        /// </summary>
        public bool WiperSelected
        {
            get
            {
                return wiperSelected;
            }
            set
            {
                wiperSelected = value;
                if (value)
                {
                    Frame = wiper;
                }
                Update("WiperSelected");
                Update("SelectedTool");
                Update("Description");
            }
        }




        private object frame;
        /// <summary>
        /// Falls back to the analyzer view when nothing has been set. Each write raises "Frame" and
        /// "ShowDrives".
        /// </summary>
        public object Frame
        {
            get
            {
                if (frame == null)
                {
                    frame = analyzer;
                }
                return frame;
            }
            set
            {
                frame = value;
                Update("Frame");
                Update("ShowDrives");
            }
        }

        /// <summary>
        /// Checks the flags in the order defragmenter, analyzer, shredder, wiper and returns the
        /// first true one's name. For example, with both AnalyzerSelected and ShredderSelected true
        /// it returns the analyzer name; it returns null when no flag is set.
        /// </summary>
        public string SelectedTool
        {
            get
            {
                if (DefragmenterSelected)
                {
                    return Localization.Defragmenter;
                }
                else if (AnalyzerSelected)
                {
                    return Localization.Analyzer;
                }
                else if (ShredderSelected)
                {
                    return Localization.Shredder;
                }
                else if (WiperSelected)
                {
                    return Localization.Wiper;
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same order as SelectedTool, so the description always matches the tool name
        /// shown.
        /// </summary>
        public string Description
        {
            get
            {
                if (DefragmenterSelected)
                {
                    return Localization.StorageDefragmenterDescription;
                }
                else if (AnalyzerSelected)
                {
                    return Localization.StorageAnalyserDescription;
                }
                else if (ShredderSelected)
                {
                    return Localization.StorageShredderDescription;
                }
                else if (WiperSelected)
                {
                    return Localization.StorageWiperDescription;
                }
                return null;
            }
        }

        /// <summary>
        /// Always true; it is notified from the Frame setter, but no flag or frame changes its
        /// value.
        /// </summary>
        public bool ShowDrives
        {
            get
            {
                return true;
            }
        }

        public ICommand ExecuteTool
        {
            get
            {
                // Launches the tool chosen by the same flag order as SelectedTool, passing a
                // parameter for that tool (-Defragmenter, -DiskAnalyze, -FILEWIPE or -DISKWIPER).
                // Nothing is launched when no flag is set.
                return GetCommand("ExecuteTool", () =>
                {
                    if (DefragmenterSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs
                        {
                            Executable = "Dalrotia.SystemSpeedup.Tools.exe",
                            Parameters = "-Defragmenter"
                        });
                    }
                    else if (AnalyzerSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs
                        {
                            Executable = "Dalrotia.SystemSpeedup.Tools.exe",
                            Parameters = "-DiskAnalyze"
                        });
                    }
                    else if (ShredderSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs
                        {
                            Executable = "Dalrotia.SystemSpeedup.Tools.exe",
                            Parameters = "-FILEWIPE"
                        });
                    }
                    else if (WiperSelected)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs
                        {
                            Executable = "Dalrotia.SystemSpeedup.Tools.exe",
                            Parameters = "-DISKWIPER"
                        });
                    }
                    
                });
            }
        }
    }

   
}
