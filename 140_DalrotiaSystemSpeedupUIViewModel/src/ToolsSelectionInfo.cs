/*
 * Plain data holder for one tool category button. IsChecked is an auto-property, so later changes
 * raise no notification.
 */
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class ToolsSelectionInfo
    {
        public object Text { get; set; }
        public object Command { get; set; }
        public object Image { get; set; }
        public bool IsChecked { get; set; }
    }
}
