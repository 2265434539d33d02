// The MiniGui's strongly typed resources class (first commit lacks it and its .resx);
// the texts are in ResourcesEvreBexMiniGui.resx beside this file.
using System.Globalization;
using System.Resources;

namespace Dalrotia.OE.MiniGui.Properties
{
    public class ResourcesEvreBexMiniGui
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("Dalrotia.OE.MiniGui.Properties.ResourcesEvreBexMiniGui", typeof(ResourcesEvreBexMiniGui).Assembly));

        public static CultureInfo Culture { get; set; }
    }
}
