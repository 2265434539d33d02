/*
 * Plain data holder for one tool tile: name, description, glyph and command, all typed object,
 * with no change notification.
 */
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class ToolsPageInfo
    {
        public object Name { get; set; }
        public object Description { get; set; }
        public object Command { get; set; }
        public object Image { get; set; }
    }
}
