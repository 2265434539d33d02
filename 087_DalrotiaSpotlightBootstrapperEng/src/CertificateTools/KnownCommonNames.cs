/*
 * Lists the accepted signer common names per publisher, for passing as validCommonNames; matching
 * against them is exact and case-sensitive.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
    public static class KnownCommonNames
    {
        public static readonly string[] Dalrotia = {
            "Contoso Signing GmbH & Co. KG",
            "Contoso Signing GmbH",
            "Fabrikam Software Inc."
        };

        public static readonly string[] Microsoft = {
            "Microsoft Corporation"
        };
    }
}
