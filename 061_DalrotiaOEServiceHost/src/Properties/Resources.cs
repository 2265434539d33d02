// Resource strings the service host reads that its generated resource class lacks.
namespace Dalrotia.OE.ServiceHost.Properties
{
    public partial class ResourcesEvreBexServiceHost
    {
        /// <summary>
        /// Each property looks its key up through ResourceManager with resourceCulture on every
        /// read, so the text follows whatever culture the class holds at that moment, and a key
        /// absent from the resources yields null.
        /// </summary>
        public static string ThisComputer => ResourceManager.GetString("ThisComputer", resourceCulture);

        public static string MyDevices => ResourceManager.GetString("MyDevices", resourceCulture);

        public static string renewalTabText => ResourceManager.GetString("renewalTabText", resourceCulture);

        public static string SafeShoppingEnabled => ResourceManager.GetString("SafeShoppingEnabled", resourceCulture);

        public static string SafeShoppingDisabled => ResourceManager.GetString("SafeShoppingDisabled", resourceCulture);
    }
}
