// The tooltip texts MainWindowViewModel names (Resources.ToolTip, missing from the first commit), read as Localization reads its texts.
using System.Resources;

namespace Dalrotia.GameBooster.UI.Resources.ToolTip
{
    public class ToolTip
    {
        private static readonly ResourceManager Manager = new ResourceManager("Dalrotia.GameBooster.UI.Resources.ToolTip.ToolTip", typeof(ToolTip).Assembly);

        public static string LicenseAndSettings => Manager.GetString("LicenseAndSettings", Text.Localization.Culture);
    }
}
