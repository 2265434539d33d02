/*
 * Supplies the view models behind the file shredder screens. InputItem pairs a path with its large
 * shell icon, menu commands and texts. DeletionMethodEntry builds one shared static list with an
 * entry for each ShredderMethods value except Unknown, taking names and tooltips from a localized
 * table and the safety level from DeletionMethodFactory. FileShredderMainViewModel is a proxy that
 * opens on the choose page, picks panel animations by view type name, and blocks the main menu
 * each time it sets a page itself.
 */
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Infrastructure.Common.ApplicationShutdown;
using Dalrotia.SystemSpeedup.UI.Common.Schedulers;
using Dalrotia.SystemSpeedup.UI.Common.Services.Events;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.FileShredderPane;
// using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.MessageBox; (a namespace declared nowhere; declaring it would hide System.Windows.MessageBox from the sibling Features pages)
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.ProgressPane;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;


namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class InputItem
    {
        public InputItem(string path, List<ICommand> menuCommands, object texts) 
        {
            MenuCommands = menuCommands;
            Path = path;
            // The icon is fetched once, here, so changing Path later does not refresh Img.
            Img = ShellIcon2.GetIcon(path, ShellIcon2.IconSize.Large, ShellIcon2.ItemState.Undefined);
            Texts = texts;
        }

        public ImageSource Img { get; set;}
        public string Path { get; set; }
        public List<ICommand> MenuCommands { get; set; }

        public object Texts { get; set; }
    }

    public class DeletionMethodEntry
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so this table is
        /// filled before any entry is created. Name and Tooltip look up Method here and throw
        /// KeyNotFoundException for a method with no row, so a new ShredderMethods value needs a
        /// row as well.
        /// </summary>
        protected static Dictionary<ShredderMethods, MethodStrings> MethodToolTips = new Dictionary<ShredderMethods, MethodStrings>
        {
            { ShredderMethods.NAVSO_P_5020, new MethodStrings() { Name = Localization.FileShredder_AFSSI_5020, Tooltip= Localization.FileShredder_AFSSI_5020__3_Passes } },
            { ShredderMethods.Random,       new MethodStrings() { Name = Localization.FileShredder_Basic_Random,      Tooltip= Localization.FileShredder_Basic_Random_1_Pass } },
            { ShredderMethods.DoD_E,        new MethodStrings() { Name = Localization.FileShredder_BeyondDoD_3_7_3,   Tooltip= Localization.FileShredder_BeyondDoD_3_7_3__13_Passes} },
            { ShredderMethods.VSITR,        new MethodStrings() { Name = Localization.FileShredder_VSITR,             Tooltip= Localization.FileShredder_German_VSITR__7_Passes} },
            { ShredderMethods.Gutmann,      new MethodStrings() { Name = Localization.FileShredder_Gutmann,           Tooltip= Localization.FileShredder_Gutmann__35_Passes} },
            { ShredderMethods.MFM,          new MethodStrings() { Name = Localization.FileShredder_NAVSO_P_5239_26_MFM,Tooltip= Localization.FileShredder_NAVSO_P_5239_26_MFM__3_Passes} },
            { ShredderMethods.RLL,          new MethodStrings() { Name = Localization.FileShredder_NAVSO_P_5239_26_RLL,Tooltip= Localization.FileShredder_NAVSO_P_5239_26_RLL__3_Passes} },
            { ShredderMethods.GOST_P50739,  new MethodStrings() { Name = Localization.FileShredder_GOST_P50739_95,     Tooltip= Localization.FileShredder_Russian_GOST_P50739_95__2_Passes} },
            { ShredderMethods.Schneier,     new MethodStrings() { Name = Localization.FileShredder_Schneier,          Tooltip= Localization.FileShredder_Schneier__7_Passes} },
            { ShredderMethods.DoD_M_ECE,    new MethodStrings() { Name = Localization.FileShredder_DoD_522022_M_ECE,  Tooltip= Localization.FileShredder_US_DoD_522022_M_ECE__7_Passes} },
            { ShredderMethods.DoD_M_E,      new MethodStrings() { Name = Localization.FileShredder_DoD_522022_M_E,    Tooltip= Localization.FileShredder_US_DoD_522022_M_E__3_Passes} }
        };

        public class MethodStrings
        {

            public string Name { get; set; }
            public string Tooltip { get; set; }
        }

        static DeletionMethodEntry()
        {
            DeletionMethodCollection = new ObservableCollection<DeletionMethodEntry>();


            // Enum.GetValues returns the values in order of their underlying numbers, and the list
            // is built in that order.
            foreach (ShredderMethods method in Enum.GetValues(typeof(ShredderMethods)))
            {
                if (method == ShredderMethods.Unknown)
                    continue;

                DeletionMethodCollection.Add(new DeletionMethodEntry(method));
            }
        }

        public static DeletionMethodEntry Get(ShredderMethods method)
        {
            // Returns null for a method with no entry, e.g. Unknown, which the static constructor
            // skips.
            return DeletionMethodCollection.Where(e => e.Method == method).FirstOrDefault();
        }

        public DeletionMethodEntry(ShredderMethods method)
        {
            Method = method;
        }

        public ShredderMethods Method { get ; }

        public SafetyMode Mode
        {
            // Computed again on every read, not cached.
            get => DeletionMethodFactory.ShredderMethodSafetyLevel(Method);
        }

        public string ModeString
        {
            get
            {
                // Only Basic counts as basic; every other safety level is shown as military.
                if (Mode == SafetyMode.Basic)
                {
                    return Localization.FileShredderBasic;
                }
                return Localization.FileShredderMilitary;
            }
        }
        public string Tooltip
        {
            get => MethodToolTips[Method].Tooltip;
        }

        public string Name
        {
            get => 
                MethodToolTips[Method].Name;
        }


        /// <summary>
        /// Assigned only in the static constructor, and shared by every user of this class.
        /// </summary>
        public static ObservableCollection<DeletionMethodEntry> DeletionMethodCollection;
    }


    public class FileShredderMainViewModel : ProxyViewModel
    {
        public FileShredderMainViewModel()
        {
            Name = "FileShredder";
            ForwardViewEvents = false;
        }

        /// <summary>
        /// A default page is chosen only on the first initialization, so the view keeps its current
        /// page when it is shown again. The call resolves to this class's SetActivePage, so the
        /// menu is blocked here too.
        /// </summary>
        protected override void InitializeView()
        {

            if (ActivePage == null)
            {
                Log.Verbose(LogModule.UI, $"<{Name}> Setting and switching to default first page");
                SetActivePage(FileShredderViewKeyNames.FileShredderChoose.ToString());

            }
            // Raises the change event even when ActivePage was already set, so the view picks up
            // the current page.
            Update(nameof(ActivePage));
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            // Compares the runtime class name of the view, so the choose view's class must be
            // named exactly like the enum member for the centered animation to apply.
            var view = newView.GetType().Name;
            if (view == FileShredderViewKeyNames.FileShredderChoose.ToString())
            {
                direction = PanelAnimationInfo.Direction.Center;
                animation = PanelAnimationInfo.Animation.FadeAndMove;
                return;
            }

            // make it appear from left
            direction = PanelAnimationInfo.Direction.Left;
            animation = PanelAnimationInfo.Animation.FadeAndMove;
        }

        /// <summary>
        /// Declared with new, not override, so a call through a base-typed reference runs only the
        /// base method and leaves the main menu unblocked.
        /// </summary>
        public new void SetActivePage(string viewKey)
        {
            base.SetActivePage(viewKey);
            // The main window view model is resolved from the container under its type name as
            // key. The cast throws InvalidCastException if another object is registered under that
            // key.
            var mainVm = (MainWindowViewModel)Container.Resolve<object>(typeof(MainWindowViewModel).Name);
            mainVm.BlockMainMenu = true;
        }
    }
}
