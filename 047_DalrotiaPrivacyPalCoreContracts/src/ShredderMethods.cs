using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Serializable, and the values follow declaration order. Inserting or reordering members
    /// changes what a stored FileShredderAlgorithm setting maps to. Keep None last and add new
    /// methods just before it. The summaries carry display names because member names cannot hold
    /// the characters those names use.
    /// </summary>
    [Serializable]
    public enum ShredderMethods
    {
        /// <summary>
        /// Simple_Random_1_Pass
        /// </summary>
        Basic_Random_1_Pass,

        /// <summary>
        /// Gutmann_(35_Passes)
        /// </summary>
        Gutmann__35_Passes,

        /// <summary>
        /// BeyondDoD_3-7-3_(13_Passes)
        /// </summary>
        BeyondDoD_3_7_3__13_Passes,

        /// <summary>
        /// Schneier_(7_Passes)
        /// </summary>
        Schneier__7_Passes,

        /// <summary>
        /// US_DoD_5220.22-M_-_ECE_(7_Passes)
        /// </summary>
        US_DoD_522022_M_ECE__7_Passes,

        /// <summary>
        /// German_VSITR_(7_Passes)
        /// </summary>
        German_VSITR__7_Passes,

        /// <summary>
        /// NAVSO_P-5239-26_RLL_(3_Passes)
        /// </summary>
        NAVSO_P_5239_26_RLL__3_Passes,

        /// <summary>
        /// NAVSO_P-5239-26_MFM_(3_Passes)
        /// </summary>
        NAVSO_P_5239_26_MFM__3_Passes,

        /// <summary>
        /// AFSSI_5020_(3_Passes)
        /// </summary>
        AFSSI_5020__3_Passes,

        /// <summary>
        /// US_DoD_5220.22-M_-_E_(3_Passes)
        /// </summary>
        US_DoD_522022_M_E__3_Passes,

        /// <summary>
        /// Russian_GOST_P50739-95_(2_Passes)
        /// </summary>
        Russian_GOST_P50739_95__2_Passes,

        /// <summary>
        /// Last member; its value equals the number of methods declared above it.
        /// </summary>
        None,

        // Short names the callers use, each the same value as the method above it stands for.
        BasicRandom = Basic_Random_1_Pass,
        Gutmann = Gutmann__35_Passes,
        BeyondDoD_3_7_3 = BeyondDoD_3_7_3__13_Passes,
        Ecard = BeyondDoD_3_7_3__13_Passes,
        Schneier = Schneier__7_Passes,
        US_DoD_522022_M_ECE = US_DoD_522022_M_ECE__7_Passes,
        DoD7P = US_DoD_522022_M_ECE__7_Passes,
        German_VSITR = German_VSITR__7_Passes,
        Vsitr = German_VSITR__7_Passes,
        NAVSO_P_5239_26_RLL = NAVSO_P_5239_26_RLL__3_Passes,
        NavsoRll = NAVSO_P_5239_26_RLL__3_Passes,
        NAVSO_P_5239_26_MFM = NAVSO_P_5239_26_MFM__3_Passes,
        NavsoMfm = NAVSO_P_5239_26_MFM__3_Passes,
        AFSSI_5020 = AFSSI_5020__3_Passes,
        Secure_A_9_P = AFSSI_5020__3_Passes,
        US_DoD_522022_M_E = US_DoD_522022_M_E__3_Passes,
        DoD3P = US_DoD_522022_M_E__3_Passes,
        DoD_E_3_P = US_DoD_522022_M_E__3_Passes,
        Russian_GOST_P50739_95 = Russian_GOST_P50739_95__2_Passes,
        GOST = Russian_GOST_P50739_95__2_Passes
    }
}
