/*
 * Lists the tabs that can be built. Each member's attribute gives the resource text key, icon,
 * sort order and content action parameter for its tab.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public enum TabType
    {
        [TabConfiguration(DisplayTextId = "ThisComputer", Icon = "pc-device", Order = 0, ActionParameter = "servicesrows")]
        ThisComputer, 

        [TabConfiguration(DisplayTextId = "MyDevices" , Icon = "my-devices-tab", Order = 1, ActionParameter = "mydevices")]
        MyDevices,

        [TabConfiguration(DisplayTextId = "Licenses", Icon = "refresh", Order = 2, ActionParameter = "licenses")]
        License
    }
}
