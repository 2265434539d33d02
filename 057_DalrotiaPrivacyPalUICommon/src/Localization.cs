// The PrivacyPal UI texts (the Dalrotia.PrivacyPal.UI.Resources.Text assembly, which the first commit lacks):
// a resource class with the keys the code uses, each text the key in plain words ({0}.. where the code formats it).
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Dalrotia.PrivacyPal.UI.Resources.Text
{
    public class Localization
    {
        /// <summary>Looks a key up among the texts below; a key that is not there reads as null, as with a missing resource.</summary>
        private sealed class TextResourceManager : ResourceManager
        {
            public override string GetString(string name) => GetString(name, null);

            public override string GetString(string name, CultureInfo culture) =>
                name == null ? null : typeof(Localization).GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string;
        }

        public static ResourceManager ResourceManager { get; } = new TextResourceManager();

        public static CultureInfo Culture { get; set; }

        public static string AboutCopyright => "About copyright";
        public static string AboutFreeVersion => "About free version";
        public static string AboutLicenseEmail => "About license email {0}";
        public static string AboutProVersion => "About pro version";
        public static string AboutVersion => "About version {0} {1}";
        public static string BtnActivateNow => "Btn activate now";
        public static string BtnCheckRegistration => "Btn check registration";
        public static string BuyOnline => "Buy online";
        public static string CleanDoneItemTooltipApplicationUsage => "Clean done item tooltip application usage";
        public static string CleanDoneItemTooltipBrowserCache => "Clean done item tooltip browser cache";
        public static string CleanDoneItemTooltipBrowserCookies => "Clean done item tooltip browser cookies";
        public static string CleanDoneItemTooltipBrowserHistory => "Clean done item tooltip browser history";
        public static string CleanDoneItemTooltipChatLogs => "Clean done item tooltip chat logs";
        public static string CleanupProgress => "Cleanup progress {0}";
        public static string CleanupStarting => "Cleanup starting";
        public static string CloseApplicationsMessage => "Close applications message";
        public static string CustomLevelUppercase => "Custom level uppercase";
        public static string DalrotiaPrivacyOptimizer => "Dalrotia privacy optimizer";
        public static string DigitalTracesCategoriesSelected => "Digital traces categories selected {0}";
        public static string DigitalTracesCategoriesSize => "Digital traces categories size {0}";
        public static string DigitalTracesCategoriesTitle => "Digital traces categories title";
        public static string DigitalTracesEntry => "Digital traces entry";
        public static string DigitalTracesFileName => "Digital traces file name";
        public static string DigitalTracesLocation => "Digital traces location";
        public static string DigitalTracesPath => "Digital traces path";
        public static string DigitalTracesSelectedCount => "Digital traces selected count {0}";
        public static string FileShredderAcceptShredSSD => "File shredder accept shred ssd";
        public static string FileShredderAcceptShredSSDDescription => "File shredder accept shred ssddescription";
        public static string FileShredderAcceptTrimSSD => "File shredder accept trim ssd";
        public static string FileShredderAcceptTrimSSDDescription => "File shredder accept trim ssddescription";
        public static string FileShredderBasic => "File shredder basic";
        public static string FileShredderErrorMessage => "File shredder error message {0}";
        public static string FileShredderFailedShred => "File shredder failed shred";
        public static string FileShredderMilitary => "File shredder military";
        public static string FileShredderShredded => "File shredder shredded";
        public static string FileShredderShreddingAction => "File shredder shredding action";
        public static string FileShredderValidationError => "File shredder validation error";
        public static string FileShredder_AFSSI_5020 => "File shredder afssi 5020";
        public static string FileShredder_AFSSI_5020__3_Passes => "File shredder afssi 5020 3 passes";
        public static string FileShredder_Basic_Random => "File shredder basic random";
        public static string FileShredder_Basic_Random_1_Pass => "File shredder basic random 1 pass";
        public static string FileShredder_BeyondDoD_3_7_3 => "File shredder beyond do d 3 7 3";
        public static string FileShredder_BeyondDoD_3_7_3__13_Passes => "File shredder beyond do d 3 7 3 13 passes";
        public static string FileShredder_DoD_522022_M_E => "File shredder do d 522022 m e";
        public static string FileShredder_DoD_522022_M_ECE => "File shredder do d 522022 m ece";
        public static string FileShredder_GOST_P50739_95 => "File shredder gost p50739 95";
        public static string FileShredder_German_VSITR__7_Passes => "File shredder german vsitr 7 passes";
        public static string FileShredder_Gutmann => "File shredder gutmann";
        public static string FileShredder_Gutmann__35_Passes => "File shredder gutmann 35 passes";
        public static string FileShredder_NAVSO_P_5239_26_MFM => "File shredder navso p 5239 26 mfm";
        public static string FileShredder_NAVSO_P_5239_26_MFM__3_Passes => "File shredder navso p 5239 26 mfm 3 passes";
        public static string FileShredder_NAVSO_P_5239_26_RLL => "File shredder navso p 5239 26 rll";
        public static string FileShredder_NAVSO_P_5239_26_RLL__3_Passes => "File shredder navso p 5239 26 rll 3 passes";
        public static string FileShredder_Russian_GOST_P50739_95__2_Passes => "File shredder russian gost p50739 95 2 passes";
        public static string FileShredder_Schneier => "File shredder schneier";
        public static string FileShredder_Schneier__7_Passes => "File shredder schneier 7 passes";
        public static string FileShredder_US_DoD_522022_M_ECE__7_Passes => "File shredder us do d 522022 m ece 7 passes";
        public static string FileShredder_US_DoD_522022_M_E__3_Passes => "File shredder us do d 522022 m e 3 passes";
        public static string FileShredder_VSITR => "File shredder vsitr";
        public static string FixingPrivacySettings => "Fixing privacy settings";
        public static string General => "General";
        public static string HideAdvanced => "Hide advanced";
        public static string LightLevelUppercase => "Light level uppercase";
        public static string LoadingCheckingSubtitle => "Loading checking subtitle";
        public static string LoadingCheckingTitle => "Loading checking title";
        public static string LoadingGoodAfternoon => "Loading good afternoon";
        public static string LoadingGoodAfternoonAnonymous => "Loading good afternoon anonymous";
        public static string LoadingGoodEvening => "Loading good evening";
        public static string LoadingGoodEveningAnonymous => "Loading good evening anonymous";
        public static string LoadingGoodMorning => "Loading good morning";
        public static string LoadingGoodMorningAnonymous => "Loading good morning anonymous";
        public static string LoadingSalutationSubtitle => "Loading salutation subtitle";
        public static string LoadingStartupSubtitle => "Loading startup subtitle";
        public static string LoadingStartupTitle => "Loading startup title";
        public static string LookingForDigitalTraces => "Looking for digital traces";
        public static string LookingForIssues => "Looking for issues";
        public static string ProBadgeText => "Pro badge text";
        public static string RenewNow => "Renew now";
        public static string ResultCategorySeparator => "Result category separator";
        public static string SelectDigitalTracesApplicationUsage => "Select digital traces application usage";
        public static string SelectDigitalTracesBrowserCache => "Select digital traces browser cache";
        public static string SelectDigitalTracesBrowserCookies => "Select digital traces browser cookies";
        public static string SelectDigitalTracesBrowserHistory => "Select digital traces browser history";
        public static string SelectDigitalTracesChatLogs => "Select digital traces chat logs";
        public static string SelectDigitalTracesDefaultToolTip => "Select digital traces default tool tip {0} {1}";
        public static string SelectDigitalTracesSessionInput => "Select digital traces session input";
        public static string SelectDigitalTracesTitle => "Select digital traces title {0}";
        public static string SettingsGeneralDescription => "Settings general description";
        public static string SettingsLanguage => "Settings language";
        public static string SettingsReset => "Settings reset";
        public static string SettingsResetButton => "Settings reset button";
        public static string SettingsResetConfirmation => "Settings reset confirmation";
        public static string SettingsResetDescription => "Settings reset description";
        public static string ShowAdvanced => "Show advanced";
        public static string StandardLevelUppercase => "Standard level uppercase";
        public static string StartupShutdownInstanceByAnotherUser => "Startup shutdown instance by another user";
        public static string StartupShutdownNoServiceFoundText => "Startup shutdown no service found text";
        public static string UrlConnectFallback => "Url connect fallback";
        public static string UrlOnGoingFeedback => "Url on going feedback";
        public static string UrlSupport => "Url support";
        public static string UrlTriggeredFeedback => "Url triggered feedback";
        public static string WindowTitle => "Window title";
    }
}
