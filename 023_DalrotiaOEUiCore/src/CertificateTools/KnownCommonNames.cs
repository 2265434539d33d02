namespace Dalrotia.OE.UiCore.CertificateTools
{
    /// <summary>
    /// Defines the known certificate owners.
    /// </summary>
    public static class KnownCommonNames
    {
        /// <summary>
        /// Names of the Dalrotia companies.
        /// </summary>
        public static readonly string[] Dalrotia = new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" };

        /// <summary>
        /// The name of the Microsoft corporation.
        /// </summary>
        public static readonly string[] Microsoft = new[] { "Microsoft Corporation" };
    }
}
