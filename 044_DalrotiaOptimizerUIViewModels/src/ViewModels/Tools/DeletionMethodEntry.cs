/*
 * Wraps a shredder method value so it can be shown in the UI with a localized name, tooltip and
 * mode label. A static dictionary supplies the name and tooltip strings for each method. A static
 * shared collection holds the entries, and Get looks an entry up by its method. Every property is
 * worked out again on each read, and the constructor does not add the new entry to the shared
 * collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    public class DeletionMethodEntry
    {
        /// <summary>
        /// Holds the pair of localized display strings kept for one shredder method.
        /// </summary>
        public class MethodStrings
        {
            public string Name { get; set; }
            public string Tooltip { get; set; }
        }

        /// <summary>
        /// Built once, when the type is first used. It has entries for only the eleven listed
        /// methods, so Name and Tooltip throw KeyNotFoundException for any other method value.
        /// </summary>
        protected static Dictionary<ShredderMethods, MethodStrings> MethodToolTips = new Dictionary<ShredderMethods, MethodStrings> 
        {
									{ShredderMethods.KAFS_5020, new MethodStrings{
               Name=Localization.FileShredder_AFSSI_5020,
               Tooltip= Localization.FileShredder_AFSSI_5020__3_Passes}},
								{ShredderMethods.Basic_Random, new MethodStrings{
               Name= Localization.FileShredder_Basic_Random,
               Tooltip= Localization.FileShredder_Basic_Random_1_Pass}},
								{ShredderMethods.DoD_E_85504, new MethodStrings{
               Name= Localization.FileShredder_BeyondDoD_3_7_3,
               Tooltip= Localization.FileShredder_BeyondDoD_3_7_3__13_Passes}},
								{ShredderMethods.German_VSITR, new MethodStrings{
               Name=Localization.FileShredder_VSITR, 
               Tooltip= Localization.FileShredder_German_VSITR__7_Passes}},
								{ShredderMethods.Gutmann, new MethodStrings{
               Name= Localization.FileShredder_Gutmann,
               Tooltip= Localization.FileShredder_Gutmann__35_Passes}},
								{ShredderMethods.NAVSO_P_5239_26_MFM, new MethodStrings{
               Name= Localization.FileShredder_NAVSO_P_5239_26_MFM,
               Tooltip= Localization.FileShredder_NAVSO_P_5239_26_MFM__3_Passes}},
								{ShredderMethods.NAVSO_P_5239_26_RLL, new MethodStrings{
               Name= Localization.FileShredder_NAVSO_P_5239_26_RLL,
               Tooltip= Localization.FileShredder_NAVSO_P_5239_26_RLL__3_Passes}},
								{ShredderMethods.Russian_GOST_P50739_95, new MethodStrings{
               Name= Localization.FileShredder_GOST_P50739_95,
               Tooltip= Localization.FileShredder_Russian_GOST_P50739_95__2_Passes}},
								{ShredderMethods.Schneier, new MethodStrings{
               Name= Localization.FileShredder_Schneier,
               Tooltip= Localization.FileShredder_Schneier__7_Passes}},
								{ShredderMethods.US_DoD_522022_M_ECE, new MethodStrings{
               Name= Localization.FileShredder_DoD_522022_M_ECE,
               Tooltip= Localization.FileShredder_US_DoD_522022_M_ECE__7_Passes}},
								{ShredderMethods.US_DoD_522022_M_E, new MethodStrings{
               Name= Localization.FileShredder_DoD_522022_M_E,
               Tooltip= Localization.FileShredder_US_DoD_522022_M_E__3_Passes}}
        };

        /// <summary>
        /// One collection shared by all code. Because it is an ObservableCollection, bound views
        /// are told when entries are added or removed.
        /// </summary>
        public static ObservableCollection<DeletionMethodEntry> DeletionMethodCollection = new ObservableCollection<DeletionMethodEntry>();

        /// <summary>
        /// Scans the collection in order and returns the first entry whose Method matches, so if
        /// there are duplicates the earliest one wins. It returns null when there is no match,
        /// including when the collection is empty.
        /// </summary>
        public static DeletionMethodEntry Get(ShredderMethods method)
        {
            return DeletionMethodCollection.Where(e=>e.Method==method).FirstOrDefault();
        }

        /// <summary>
        /// Only stores the method value and does not check that the dictionary has strings for it.
        /// </summary>
        public DeletionMethodEntry(ShredderMethods method)
        {
            Method = method;
        }

        public ShredderMethods Method { get; set; }

        public SafetyMode Mode
        {
            get
            {
                // Calls the factory on every read to get the deletion method for this value, then
                // returns that method's Mode.
                return DeletionMethodFactory.GetSelectedDeletionMethod(Method).Mode;
            }
        }

        public string ModeString
        {
            get
            {
                // Any mode other than Basic gets the Military label.
                return this.Mode==SafetyMode.Basic?Localization.FileShredderBasic:Localization.FileShredderMilitary;
            }
        }

        public string Tooltip
        {
            get
            {
                // Indexer lookup, so a method missing from MethodToolTips throws here instead of
                // returning null.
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
