/*
 * Holds fixed arrays of signer common names, in the form AuthenticodeVerifier compares exactly
 * against a certificate's simple name.
 */
namespace Dalrotia.OE.ServiceHost.CertificateTools
{
    public static class KnownCommonNames
    {
        public static readonly string[] Dalrotia = new string[] { "Example Publisher Ltd & Partners", "Example Publisher Ltd" };
        public static readonly string[] Microsoft = { "Microsoft Corporation" };
    }
}
