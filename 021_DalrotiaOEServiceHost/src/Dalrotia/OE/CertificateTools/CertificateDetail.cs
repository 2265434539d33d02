namespace Dalrotia.OE.CertificateTools
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Holds the expected details of a certificate so a presented certificate can be matched
    /// against them field by field.
    /// </summary>
    internal struct CertificateDetail
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateDetail" /> struct.
        /// </summary>
        /// <param name="issuer">The issuer.</param>
        /// <param name="certificateHash">The certificate hash.</param>
        /// <param name="publicKey">The public key.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="subject">The subject.</param>
        public CertificateDetail(string issuer, string certificateHash, string publicKey, string serialNumber, string subject)
            : this()
        {
            // Every field must be non-null before HasSameDetailsAs is called, since each
            // comparison calls Equals on the stored string; a default instance would throw there.
            this.Issuer = issuer;
            this.CertificateHash = certificateHash;
            this.PublicKey = publicKey;
            this.SerialNumber = serialNumber;
            this.Subject = subject;
        }

        /// <summary>
        /// Gets the issuer.
        /// </summary>
        /// <value>
        /// The issuer.
        /// </value>
        public string Issuer { get; private set; }

        /// <summary>
        /// Gets the certificate hash.
        /// </summary>
        /// <value>
        /// The certificate hash.
        /// </value>
        public string CertificateHash { get; private set; }

        /// <summary>
        /// Gets the public key.
        /// </summary>
        /// <value>
        /// The public key.
        /// </value>
        public string PublicKey { get; private set; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public string Subject { get; private set; }

        /// <summary>
        /// Determines whether the specified certificate has same details as this instance.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns>
        ///   <see langword="true" /> if the specified certificate has same details as this instance; otherwise, <see langword="false" />.
        /// </returns>
        public bool HasSameDetailsAs(X509Certificate certificate)
        {
            // A null certificate gives false before any field is read. All five fields must match,
            // and each compares ignoring case, so hex strings such as a hash in upper or lower
            // case still match.
            return certificate != null && this.CertificateHash.Equals(certificate.GetCertHashString(), StringComparison.InvariantCultureIgnoreCase)
                && this.Issuer.Equals(certificate.Issuer, StringComparison.InvariantCultureIgnoreCase)
                && this.PublicKey.Equals(certificate.GetPublicKeyString(), StringComparison.InvariantCultureIgnoreCase)
                && this.SerialNumber.Equals(certificate.GetSerialNumberString(), StringComparison.InvariantCultureIgnoreCase)
                && this.Subject.Equals(certificate.Subject, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
