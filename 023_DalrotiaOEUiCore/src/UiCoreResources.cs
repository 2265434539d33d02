// UI-core classes the tray (081) uses that the first commit lacks: the expansion of resource
// references in texts and the UI core's resource strings.
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;

namespace Dalrotia.OE.UiCore
{
    /// <summary>Replaces each {{Name}} in a text with the resource string of that name; unknown names stay as written.</summary>
    public static class ResourceStringExpander
    {
        private static readonly Regex Reference = new Regex(@"\{\{\s*(\w+)\s*\}\}");

        public static string Expand(ResourceManager resourceManager, string text)
        {
            return text == null ? null : Reference.Replace(text, m => resourceManager.GetString(m.Groups[1].Value, CultureInfo.CurrentUICulture) ?? m.Value);
        }
    }
}

namespace Dalrotia.OE.UiCore.Properties
{
    /// <summary>The UI core's resource strings (src/Properties/ResourcesEvreBexUiCore.resx).</summary>
    public class ResourcesEvreBexUiCore
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager =
            new ResourceManager("Dalrotia.OE.UiCore.Properties.ResourcesEvreBexUiCore", typeof(ResourcesEvreBexUiCore).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string restartComputerQuestion => ResourceManager.GetString("restartComputerQuestion", Culture);
    }
}
