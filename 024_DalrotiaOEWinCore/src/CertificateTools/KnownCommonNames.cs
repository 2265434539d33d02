/*
 * Holds the certificate common names known for the two named publishers, as shared string arrays.
 */
namespace Dalrotia.OE.WinCore.CertificateTools
{
    public static class KnownCommonNames
    {
        public static readonly string[] Dalrotia = new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" };

        public static readonly string[] Microsoft = new[] { "Microsoft Corporation" };
    }
}
