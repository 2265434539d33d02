/*
 * Pairs each shredder method with its display name, tooltip and safety mode for the UI to list. A
 * static table maps each method to its localized name and tooltip. A shared static collection
 * holds the entries, and Get looks them up there; the collection starts empty, so Get returns null
 * until something fills it. Mode is not stored but is asked of DeletionMethodFactory on every
 * read, and ModeString turns it into localized text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Service.FileShredder;
using Dalrotia.PrivacyPal.UI.Resources.Text;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class DeletionMethodEntry
    {
        public class MethodStrings
        {
            public string Name { get; set; }
            public string Tooltip { get; set; }
        }

        /// <summary>
        /// Name and Tooltip index this table by Method, so reading either one for a method with no
        /// row here throws KeyNotFoundException.
        /// </summary>
        protected static Dictionary<ShredderMethods, MethodStrings> MethodToolTips = new Dictionary<ShredderMethods, MethodStrings>
        {
            { ShredderMethods.AFSSI_5020,            new MethodStrings { Name = Localization.FileShredder_AFSSI_5020,            Tooltip = Localization.FileShredder_AFSSI_5020__3_Passes } },
            { ShredderMethods.BasicRandom,           new MethodStrings { Name = Localization.FileShredder_Basic_Random,          Tooltip = Localization.FileShredder_Basic_Random_1_Pass} },
            { ShredderMethods.BeyondDoD_3_7_3,       new MethodStrings { Name = Localization.FileShredder_BeyondDoD_3_7_3,       Tooltip = Localization.FileShredder_BeyondDoD_3_7_3__13_Passes } },
            { ShredderMethods.German_VSITR,          new MethodStrings { Name = Localization.FileShredder_VSITR,                 Tooltip = Localization.FileShredder_German_VSITR__7_Passes } },
            { ShredderMethods.Gutmann,               new MethodStrings { Name = Localization.FileShredder_Gutmann,               Tooltip = Localization.FileShredder_Gutmann__35_Passes } },
            { ShredderMethods.NAVSO_P_5239_26_MFM,   new MethodStrings { Name = Localization.FileShredder_NAVSO_P_5239_26_MFM,   Tooltip = Localization.FileShredder_NAVSO_P_5239_26_MFM__3_Passes } },
            { ShredderMethods.NAVSO_P_5239_26_RLL,   new MethodStrings { Name = Localization.FileShredder_NAVSO_P_5239_26_RLL,   Tooltip = Localization.FileShredder_NAVSO_P_5239_26_RLL__3_Passes } },
            { ShredderMethods.Russian_GOST_P50739_95,new MethodStrings { Name = Localization.FileShredder_GOST_P50739_95,         Tooltip = Localization.FileShredder_Russian_GOST_P50739_95__2_Passes } },
            { ShredderMethods.Schneier,              new MethodStrings { Name = Localization.FileShredder_Schneier,              Tooltip = Localization.FileShredder_Schneier__7_Passes } },
            { ShredderMethods.US_DoD_522022_M_ECE,   new MethodStrings { Name = Localization.FileShredder_DoD_522022_M_ECE,       Tooltip = Localization.FileShredder_US_DoD_522022_M_ECE__7_Passes } },
            { ShredderMethods.US_DoD_522022_M_E,     new MethodStrings { Name = Localization.FileShredder_DoD_522022_M_E,         Tooltip = Localization.FileShredder_US_DoD_522022_M_E__3_Passes } },
        };

        /// <summary>
        /// Returns the first entry in DeletionMethodCollection with the given method, or null when
        /// none matches, including while the collection is still empty.
        /// </summary>
        public static DeletionMethodEntry Get(ShredderMethods method)
        {
            return DeletionMethodCollection.Where(e => e.Method == method).FirstOrDefault();
        }

        /// <summary>
        /// Static, so every view model that reads it shares the same entries; it is filled from
        /// outside this class.
        /// </summary>
        public static ObservableCollection<DeletionMethodEntry> DeletionMethodCollection =
            new ObservableCollection<DeletionMethodEntry>();

        public DeletionMethodEntry(ShredderMethods method)
        {
            Method = method;
        }

        public ShredderMethods Method { get; set; }

        /// <summary>
        /// Looked up from the factory on each read instead of being cached, so it follows whatever
        /// the factory returns for Method at that moment.
        /// </summary>
        public SafetyMode Mode
        {
            get
            {
                return DeletionMethodFactory.GetSelectedDeletionMethod(Method).Mode;
            }
        }

        /// <summary>
        /// Only Basic maps to the basic text; every other mode, not just Military, gets the
        /// military text.
        /// </summary>
        public string ModeString
        {
            get
            {
                if(Mode == SafetyMode.Basic)
                    return Localization.FileShredderBasic;
                else
                    return Localization.FileShredderMilitary;
            }
        }

        public string Tooltip
        {
            get
            {
                return MethodToolTips[Method].Tooltip;
            }
        }

        public string Name
        {
            get
            {
                return MethodToolTips[Method].Name;
            }
        }
    }
}
