/*
 * Holds five expected certificate values as strings and checks whether an X509Certificate matches
 * all of them. The hash, public key and serial number are compared against the string forms that
 * X509Certificate's own methods return. Every comparison ignores case, so hex strings match in
 * either letter case.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.OE.CertificateTools {
    internal struct CertificateDetail {

        /// <summary>
        /// Chaining to this() sets every backing field to its default first, which lets the
        /// auto-property setters below run inside a struct constructor.
        /// </summary>
        public CertificateDetail(
			string issuer, 
			string certificateHash, 
			string publicKey, 
			string serialNumber, 
			string subject) : this() {

            Issuer = issuer;
            CertificateHash = certificateHash;
            PublicKey = publicKey;
            SerialNumber = serialNumber;
            Subject = subject;
        }

        #region Properties

        /// <summary>
        /// Private setters mean the values can only be set through the constructor.
        /// </summary>
        public string Issuer { get; private set; }
        public string CertificateHash { get; private set; }
        public string PublicKey { get; private set; }
        public string SerialNumber { get; private set; }
        public string Subject { get; private set; }

        #endregion

        /// <summary>
        /// Returns false for a null certificate. Otherwise it stops at the first field that
        /// differs. On a default instance the properties are null, so a non-null certificate causes
        /// a NullReferenceException.
        /// </summary>
        public bool HasSameDetailsAs(X509Certificate certificate) {
            return certificate != null &&
                   CertificateHash.Equals(
                       certificate.GetCertHashString(), 
                       StringComparison.InvariantCultureIgnoreCase) &&
                   Issuer.Equals(
                       certificate.Issuer, 
                       StringComparison.InvariantCultureIgnoreCase) &&
                   PublicKey.Equals(
                       certificate.GetPublicKeyString(), 
                       StringComparison.InvariantCultureIgnoreCase) &&
                   SerialNumber.Equals(
                       certificate.GetSerialNumberString(), 
                       StringComparison.InvariantCultureIgnoreCase) &&
                   Subject.Equals(
                       certificate.Subject, 
                       StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
