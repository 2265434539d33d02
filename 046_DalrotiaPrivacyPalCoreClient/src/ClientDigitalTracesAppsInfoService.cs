/*
 * Client proxy for the host's digital-traces apps info contract: GetApplications sends the
 * selected-scanner arguments through the base class, tagged with
 * IDigitalTracesAppsInfoServiceHost, and returns the host's AppsInfoResponse.
 */
using System;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientDigitalTracesAppsInfoService : ClientBaseService, IDigitalTracesAppsInfoServiceClient
    {
        #region Overrided

        protected override Type HostServiceType
        {
            get { return typeof (IDigitalTracesAppsInfoServiceHost); }
        }

        #endregion


        #region IDigitalTracesAppsInfoServiceClient Members

        public AppsInfoResponse GetApplications(SelectedScannerArgs args)
        {
            return SendRequest<AppsInfoResponse>(args, MethodInfo.GetCurrentMethod());
        }

        #endregion
    }
}
