/*
 * Collects into one static list the three certificates that packages from the derived creators
 * must be signed with. Two come from other certificate sources, and the third is given here as a
 * literal subject and thumbprint.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Security;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public abstract class DalrotiaPackageInfoCreator
    {
        #region Private fields

        private static readonly CertificateInfo DalrotiaEloCertificate = new CertificateInfo(
            DalrotiaBootstrapperCertificate.Subject, DalrotiaBootstrapperCertificate.Thumbprint);

        private static readonly CertificateInfo DalrotiaSpotlightCertificate = new CertificateInfo(
            DalrotiaSpotlightCertificateInfoProvider.DalrotiaSpotlightCertificateInfo.Subject, 
            DalrotiaSpotlightCertificateInfoProvider.DalrotiaSpotlightCertificateInfo.Thumbprint);

        private static readonly CertificateInfo DalrotiaGmbHCertificate = new CertificateInfo(
            "DALROTIA Operations GmbH & Co. KG.", "A0A4675B1A3C526AAF8BB2FABCF0061073A6445E");

        /// <summary>
        /// Static fields initialize in textual order, so the three fields above must stay before
        /// this one or the list would hold nulls. ToList builds the list once, and every derived
        /// creator shares that one instance.
        /// </summary>
        public static readonly IEnumerable<CertificateInfo> RequiredDalrotiaCertificates = new []
        {
            DalrotiaEloCertificate,
            DalrotiaSpotlightCertificate,
            DalrotiaGmbHCertificate
        }.ToList();

        #endregion
    }
}
