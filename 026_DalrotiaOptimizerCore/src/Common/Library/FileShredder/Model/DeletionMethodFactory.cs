/*
 * Holds one shared instance of each deletion method, plus a table from each ShredderMethods value
 * to its SafetyMode. FileShredder.Start picks its method from Methods through
 * GetSelectedDeletionMethod. DeletionMethod.Mode reads its level through
 * ShredderMethodSafetyLevel.
 */
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    public class DeletionMethodFactory
    {
        #region Fields

        /// <summary>
        /// These instances are shared by every caller, so a method's cancel flag and Progress
        /// subscribers belong to whoever is using it at the time. For that reason
        /// FileShredder.Start calls Reset before each run. List order only matters if two entries
        /// share a ShredderMethod, since lookups take the first match.
        /// </summary>
        public static List<DeletionMethod> Methods = new List<DeletionMethod>
                                                   {
                                                       //Military and High Safety
                                                       new Basic_Random(),
                                                       new Gutmann(),
                                                       new BeyondDoD_3_7_3(),
                                                       new VSITR(),
                                                       new Schneier(),
                                                       new DoDMethod7P(),
                                                       new DoDMethod3P(),
                                                       new AFSSI_5020(),
                                                       new NAVSO_P_5239_26_RLL(),
                                                       new NAVSO_P_5239_26_MFM(),
                                                       new GOSTP50739(),
                                                   };

        /// <summary>
        /// Of the eleven entries, only Basic_Random_1_Pass is Basic; all the others are Military.
        /// </summary>
        protected static Dictionary<ShredderMethods, SafetyMode> _shredderMethodSafetyLevel =
                                                   new Dictionary<ShredderMethods, SafetyMode>
                                                   {
                                                       { ShredderMethods.Gutmann__35_Passes, SafetyMode.Military},
                                                       { ShredderMethods.BeyondDoD_3_7_3__13_Passes, SafetyMode.Military},
                                                       { ShredderMethods.German_VSITR__7_Passes, SafetyMode.Military},
                                                       { ShredderMethods.Schneier__7_Passes, SafetyMode.Military},
                                                       { ShredderMethods.US_DoD_522022_M_ECE__7_Passes, SafetyMode.Military},
                                                       { ShredderMethods.US_DoD_522022_M_E__3_Passes, SafetyMode.Military},
                                                       { ShredderMethods.AFSSI_5020__3_Passes, SafetyMode.Military},
                                                       { ShredderMethods.NAVSO_P_5239_26_MFM__3_Passes, SafetyMode.Military},
                                                       { ShredderMethods.NAVSO_P_5239_26_RLL__3_Passes, SafetyMode.Military},
                                                       { ShredderMethods.Russian_GOST_P50739_95__2_Passes, SafetyMode.Military},
                                                       { ShredderMethods.Basic_Random_1_Pass, SafetyMode.Basic},
                                                   };
        #endregion Fields

        #region Public Methods

        /// <summary>
        /// This is a plain dictionary indexer, so a value with no entry throws KeyNotFoundException
        /// instead of returning a default level, and DeletionMethod.Mode throws with it.
        /// </summary>
        public static SafetyMode ShredderMethodSafetyLevel(ShredderMethods method)
        {
            return _shredderMethodSafetyLevel[method];
        }

        /// <summary>
        /// Returns the first shared instance whose ShredderMethod equals chosen, or null when none
        /// matches. FileShredder.Start then calls Reset on the result, which throws for null.
        /// </summary>
        public static DeletionMethod GetSelectedDeletionMethod(ShredderMethods chosen)
        {
            return Methods.Where(m => m.ShredderMethod == chosen).FirstOrDefault();
        }
        #endregion
    }
}
