/*
 * Client proxy for the settings host. SetValue, GetValue and ResetValues each call SendRequest
 * with their own MethodBase, and ResetValues sends no arguments. Each returns the host's typed
 * reply unchanged. Disconnect does not go through SendRequest; it delegates to
 * ClientCommunicationService.
 */
using System;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientSettingsService : ClientBaseService, ISettingsServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(ISettingsServiceHost);
            }
        }

        public SettingsServiceRoot Root { get; set; }


        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            return SendRequest<SettingsGetResponse>(args, MethodBase.GetCurrentMethod());
        }
        public DefaultResponse ResetValues()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        // ISettingsServiceClient declares it; the connection is the shared one of the communication service.
        public DefaultResponse Disconnect()
        {
            return ClientCommunicationService.Disconnect();
        }
    }
}
