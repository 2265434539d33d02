namespace Dalrotia.Messaging
{
    public class ServiceLocator : IServiceLocator
    {
        public string GetServiceUrl(string serviceName)
        {
            // Both names map to one pipe address; string == is ordinal and case-sensitive, so
            // "vpn" falls through.
            if (serviceName == "VPN" || serviceName == "VpnService")
            {
                return "pipe://2839059E-A0FC-40CD-9DD4-70CD12204FB8/VPN";
            }

            if (serviceName == "Notifier")
            {
                return "pipe://0ED839BC-4295-45AD-802C-3E11EB8FED80";
            }
            // Unknown or null names return an empty string rather than throwing.
            return string.Empty;
        }
    }
}
