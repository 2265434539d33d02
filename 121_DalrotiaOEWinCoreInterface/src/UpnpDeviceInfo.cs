/*
 * Plain holder for UPnP device description fields such as friendly name, manufacturer, model and
 * URLs, with no serialization attributes.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public class UpnpDeviceInfo
    {
        public string FriendlyName { get; set; }

        public string PresentationUrl { get; set; }

        public string ManufacturerName { get; set; }

        public string ModelName { get; set; }

        public string ModelNumber { get; set; }

        public string ModelUrl { get; set; }

        public string ManufacturerUrl { get; set; }
    }
}
