/*
 * Groups the name, badge text, color, badge visibility and automation id for one service state.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class BootOptimizerServicesStates
    {
        public string Name { get; set; }
        public string ProBadgeText { get; set; }
        public object Color { get; set; }
        public object ShowProBadge { get; set; }
        public string AutomationIdString { get; set; }
    }
}
