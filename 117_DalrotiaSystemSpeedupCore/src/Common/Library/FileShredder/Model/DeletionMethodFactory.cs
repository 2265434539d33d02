/*
 * Keeps a fixed table that pairs each shredder method with a safety level, and a static lookup
 * that reads from it. The multi-pass standards, from the 35-pass Gutmann pattern down to the
 * 2-pass GOST method, are all rated Military, and the single random pass is rated Basic.
 */
using Dalrotia.Optimizer.Common.Tools;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public class DeletionMethodFactory
    {
        /// <summary>
        /// Protected, so derived classes can read or change the shared table that every lookup goes
        /// through.
        /// </summary>
        protected static Dictionary<ShredderMethods, SafetyMode> _shredderMethodSafetyLevel
            = new Dictionary<ShredderMethods, SafetyMode>
            {
                { ShredderMethods.Gutmann__35_Passes, SafetyMode.Military },
                { ShredderMethods.BeyondDoD_3_7_3__13_Passes, SafetyMode.Military },
                { ShredderMethods.German_VSITR__7_Passes, SafetyMode.Military },
                { ShredderMethods.Schneier__7_Passes, SafetyMode.Military },
                { ShredderMethods.US_DoD_522022_M_ECE__7_Passes, SafetyMode.Military },
                { ShredderMethods.US_DoD_522022_M_E__3_Passes, SafetyMode.Military },
                { ShredderMethods.AFSSI_5020__3_Passes, SafetyMode.Military },
                { ShredderMethods.NAVSO_P_5239_26_MFM__3_Passes, SafetyMode.Military },
                { ShredderMethods.NAVSO_P_5239_26_RLL__3_Passes, SafetyMode.Military },
                { ShredderMethods.Russian_GOST_P50739_95__2_Passes, SafetyMode.Military },
                { ShredderMethods.Basic_Random_1_Pass, SafetyMode.Basic }
            };

        public static SafetyMode ShredderMethodSafetyLevel(ShredderMethods method)
        {
            // The indexer throws KeyNotFoundException for any method that has no entry in the
            // table, rather than returning a default level.
            return _shredderMethodSafetyLevel[method];
        }
    }
}
