/*
 * Decides whether a file's Authenticode signature is acceptable by pairing a WinVerifyTrust check
 * with an exact match of the signer's public key against fixed hex strings. Both public Verify
 * methods first ask whether the running assembly itself carries a certificate. If it does not,
 * every file passes. Otherwise the file must pass WinVerifyTrust, and its signer key must then
 * appear in a given list. The running assembly's key and signed state are cached in instance
 * fields on first use, so one instance reuses them across calls. The
 * HasTrustworthyDalrotiaSignature path also accepts the running assembly's own key.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.OE.CertificateTools
{
    class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        /// <summary>
        /// These are public key strings in the upper-case hex form that GetPublicKeyString
        /// produces. Matching is exact string equality, so an entry written in another case or with
        /// separators never matches.
        /// </summary>
        private static readonly List<string> TRUSTED_DALROTIA_CERTIFICATES = new List<string>()
        {
            //Dalrotia Operations GmbH Old - valid until 05.08.2016
            "3082010A0282010100C876D2B6CB80462E940846C9CB8D537DE363EC642BEE0D6DDA5AB888598B705E7AAB005D7868FE25880CB2F7979ABE5D6C97D517F3460BBA7050E31CE2B7B5BFC90071DC85DBFD6F17389E9EE40B22A7B3B569DDCC1E82F340C1B47F156A66646EB1AA89049DAF67611F7D347528262A6D4474AC05FB5F5B89407EB205D5C717CDF9A38218F1F3EABBAA799683809C25E36B6D7BA12A72E426992CBCE8A8B4C90386287475090AAB0CC8A0F28BF85F70B9A86782866A404664E8AF7513E522B88F7DF6686B40FCF1C8EB0FC61A7B4CF0211F6809A5C11FE8FE404AE2D72429E0D2F4D183F597FAEE8C0FA33F0E728ED64BD9E4963E8461EB73FFBFBEE5B269F10203010001",
            //Dalrotia Operations GmbH
            "3082010A0282010100BEDA58E6104CF53D7ECD277BF608D0E6A5CF8FB747791939C78247A49FF67594B25F124B56D0781CC8B18709C7F9F3A4474583759BE9D6999DB7BAD3828D34547A492D1A0FCE6B86A530F72D03DA448D2824B69F9FCD27CB2AAEACA814E14D562D0029B494036C1620DFFBA7C8FE5CEB49E011B4F92DC98118DA477E6928811FAF9BA68D9DC1D754C8D6FEC55ACD1C8E92E5D867FB1781D68E671BDEEDF4346D92548A23CDD7AEE39FC7FEB7FB7FD0BFB9D25E9863A5E652A324E5AFCB4C12FFF3A5C172D34E96F4119A9019A130B34D18CCF2781FC56955EED6066EDF700BA12C0AFE8262A84CCE0F3189E1482AE7FEB29C17CA1D765FCA331C10BF05D091710203010001"
        };

        /// <summary>
        /// Only GetValidPublicKeys exposes these keys. VerifySignature accepts them only when they
        /// appear in the list the caller passes, such as the sequence that method returns.
        /// </summary>
        private static readonly List<string> TRUSTED_THIRD_PARTY_CERTIFICATES = new List<string>()
        {
            //3M for Classification API, needed for NAC
            "3082010A0282010100B72641A99D7FF73E528A969AD6BD53EC10384C695EF6E7DB1657BFDCB8AFEFBE8CDDA58E466722D20FD39BF08CEC467C2318AAB0F003EBE2ADAE5967A7A45C79DF79E67E7AD5E3B6C3D448492FA6755CE0CCE9BEE9E52676ED11B94ACD9812A2B2AC3DAF1A3F40EC46FF2E6D399B1830EB9C25F44FD8E5030057EDD603413773C4DC96CDDF39651A72145C43307666C92B0A3DCB5EE63FF259B488698335EE8B180E00989AA4FD07379BE8222627E65365CC32A4435C2799FB3AB4C6C47114EAB4AB96CECCA12B36176F261C1CA16936A01A9142CEE8DA70B9944982A4DA5A27EEB738E11950B9B94BA81CDCC0F488AF47214359F0436E1E3BE79633FD8E655B0203010001",
            //Wurzel OPSWAT
            "3082010A0282010100C80111615B3A49B17EA3605ADEEC3320C079E30CD668ACC54DFC6570951519FDD752D9C781CA54DE3B801CC861E02F4B538BE35D7AB86F4AAEDD6038A4B30BF1FFCF766D6FF117FCBFA5FEA98D0F2542836671CD36A3D4CFAA26E22CFD06637A050DC8A5162EE892D23CFB556A8F5FC34EA47197DCDCE062EBF768E5C0A02F43BA346950CEF229EAAD1BFBD0A21A1EB6BC361549061CC39237DB10B8748A41D33E196153C84DA7AFF8B351A65B6907BC42147C070F31BB7968238A708E7F567595A84820B0B4EEBCCC2CC699948CF557907828BD24812F2413B8BD6FD42B2E55F362EF867D112AB111783CD1C07AC4D66F67463572322420A6129BDF3340A3D70203010001",
            //Wurzel OPSWAT sub
            "3082010A0282010100A8CF6E6B45E128CCB1230EE8F7326C391046C86882D997E1E644A351E3EBD9DE559DC06B3314C32BFAAD11780D52AB967A997900D19ED8F7E31133EDF94AE87D23D6C837E968E23C38A6DD2875AD52BAC2EFE65C8E0BE3566D2A7323F867B01CCDA297A1AFD111DB668AB917BB9D19C4E4A1095D3E652B3B5EAD9B5FF1240AED61E5E77773BB69613C55E5804CB36F9A19FF208979271A901CCFEC2C58E9130123A8E1F8C9BE2161AE9F6262B6269C66A1BC59BB9E783FA10F77D68FE4923016962964018E8C9D385F89DE71822BFD623395211D16BB99533D99DAE21448C2A2221BCB4EC719F1BA9D1E5060F93D383C6841F91FDAD759B344062B48C8CAF1F10203010001",
            //Verisign
            "3082010A0282010100AD0E2CDF4292CB0AD3D94E2B21EAD88C2B8D321E93BF4760A7F51F4EA6EE201EBCE1AA6DEE9BA03C97412EF6171E04B08827C4AD3C72AEB052E8709C67DAD650E738156AFC074969BACFBCC1B446AD9D9F2E0A057077D39995B171E40DB447937C03A286639A3B038416D637F79F52B88C00569C8F2977DB4299DD660A6B5C550BA72EFCB8C8452ACF015D6214E5975C0BC9EDCA6C81CD4CC1C985B670ED2C00873AE913FBFF1A709C0CEDB7966E205F71D9B35CB84EB8CD383DA53ECD239631804FC45675EDFC5BC69BD944A28DE633516A24B03FBA2BD4ADCA7A62C801FC8559BAB1CEA3F90547832AF174E6218C11F093A3C8DBE32DB3ED7B5DF56D05EFC50203010001"
        };

        /// <summary>
        /// Null until IsExecutingAssemblySigned first runs. After that it holds the answer for the
        /// life of this instance, including a false result.
        /// </summary>
        private bool? executingAssemblySigned = null;
        /// <summary>
        /// Set only when a certificate was found. An unsigned assembly leaves it null, so each
        /// later call reads the assembly file again.
        /// </summary>
        private string executingAssemblyPublicKey = null;

        /// <summary>
        /// Gets the certificate attached to the given file.
        /// </summary>
        /// <param name="file">The path to and filename of the file that should be checked.</param>
        /// <returns>The certificate or null if no valid certificate exists.</returns>
        internal static X509Certificate GetCertificate(string file)
        {
            // Only CryptographicException is turned into null. Any other exception type passes on
            // to the caller.
            try
            {
                return X509Certificate.CreateFromCertFile(file);
            }
            catch (CryptographicException)
            {
                // No certificate attached to file, so we can't check it.
            }
            return null;
        }

        /// <summary>
        /// Returns a sequenz with all valid public keys
        /// </summary>
        /// <returns>The public keys of all trusted certificates.</returns>
        public IEnumerable<string> GetValidPublicKeys()
        {
            // Builds a fresh list on each call, holding the first list's keys and then the
            // third-party ones. A caller that changes the result therefore leaves the static lists
            // untouched.
            var result = new List<string>();
            result.AddRange(TRUSTED_DALROTIA_CERTIFICATES);
            result.AddRange(TRUSTED_THIRD_PARTY_CERTIFICATES);
            return result;
        }

        /// <summary>
        /// Verifies whether the file is signed by Dalrotia.
        /// Also returns true if the executing assembly is not signed.
        /// </summary>
        /// <param name="file">The file to verify.</param>
        /// <returns>True if valid, otherwise false.</returns>
        public bool VerifyDalrotiaSignature(string file)
        {
            // Short-circuits: when the running assembly has no certificate, the file is never
            // examined and the result is true. An unsigned running assembly accepts any path, even
            // one with no file behind it.
            return !IsExecutingAssemblySigned() || HasTrustworthyDalrotiaSignature(file);
        }

        /// <summary>
        /// Verifies whether the file is signed by Dalrotia or a valid third party.
        /// Also returns true if the executing assembly is not signed.
        /// </summary>
        /// <param name="file">The file to verify.</param>
        /// <param name="validPublicKeys">A collection of valid public keys for third party certificates.</param>
        /// <returns>True if valid, otherwise false.</returns>
        public bool VerifySignature(string file, IEnumerable<string> validPublicKeys)
        {
            // Uses the same gate as VerifyDalrotiaSignature, but looks the signer key up only in
            // validPublicKeys, without the fallback to the running assembly's own key.
            return !IsExecutingAssemblySigned() || HasTrustworthySignature(file, validPublicKeys);
        }

        /// <summary>
        /// Tests if the given file has a valid filesignature signed with valid certificates (Dalrotia or third party).
        /// </summary>
        /// <param name="file">The file to test.</param>
        /// <param name="validPublicKeys">A collection of valid public keys for third party certificates.</param>
        /// <returns>True if the file has a valid signature, otherwise false.</returns>
        internal bool HasTrustworthySignature(string file, IEnumerable<string> validPublicKeys)
        {
            // Runs first, so a file that fails WinVerifyTrust is rejected and logged before any
            // certificate is read from it.
            if (!IsSignatureValid(file))
            {
                return false;
            }

            X509Certificate certificate = GetCertificateFromFile(file);

            return IsKnownSignature(certificate, validPublicKeys);
        }

        /// <summary>
        /// Tests if the given file has a valid filesignature signed with the known and trusted certificate.
        /// </summary>
        /// <param name="file">The file to test.</param>
        /// <returns>True if the file has a valid signature, otherwise false.</returns>
        internal bool HasTrustworthyDalrotiaSignature(string file)
        {
            if (!IsSignatureValid(file))
            {
                return false;
            }

            X509Certificate certificate = GetCertificateFromFile(file);

            // Accepts a key from the first list or, failing that, the key on the running
            // assembly's own certificate. Files signed with the same certificate as this build
            // therefore pass without being listed.
            return IsKnownSignature(certificate, TRUSTED_DALROTIA_CERTIFICATES) || IsOwnCertificate(certificate.GetPublicKeyString());
        }

        /// <summary>
        /// Tests if the given certificate is a known and trusted certificate.
        /// </summary>
        /// <param name="certificate">Certificate to test.</param>
        /// <param name="validPublicKeys">Valid public keys.</param>
        /// <returns>True if the certificate is a known trusted certificate, otherwise false.</returns>
        private bool IsKnownSignature(X509Certificate certificate, IEnumerable<string> validPublicKeys)
        {
            // GetPublicKeyString is called once per list entry until a match is found. An empty
            // list gives false. The comparison is ordinal and case-sensitive.
            return validPublicKeys.Any(trustedCertificate => trustedCertificate.Equals(certificate.GetPublicKeyString()));
        }

        /// <summary>
        /// Tests if the given certificate is only the sourounding certificate. This allows testing.
        /// </summary>
        /// <param name="publicKey">Public key to test.</param>
        /// <returns>True if the certificate is the same as the one around the executing assembly, otherwise false.</returns>
        private bool IsOwnCertificate(string publicKey)
        {
            // Gets the running assembly's key from the cache or from its file; null means the
            // assembly has no certificate.
            string internalCertificateKey = GetExecutingAssemblyCertificatePublicKey();
            // Null on either side means no match, so an unsigned running assembly never approves a
            // file through this check.
            if (publicKey == null || internalCertificateKey == null)
            {
                return false;
            }
            return internalCertificateKey.Equals(publicKey);
        }

        /// <summary>
        /// Checks if the executing assembly is signed using a certificate.
        /// </summary>
        /// <returns>True if there is a certificate, otherwise false.</returns>
        private bool IsExecutingAssemblySigned()
        {
            // Computed once; later Verify calls skip reading the assembly file.
            if (!executingAssemblySigned.HasValue)
            {
                executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }

            return executingAssemblySigned.Value;
        }

        /// <summary>
        /// Gets the public key of the certificate around the currently executing assembly.
        /// </summary>
        /// <returns>The public key as a hex string or null if no certificate is available.</returns>
        private string GetExecutingAssemblyCertificatePublicKey()
        {
            if (executingAssemblyPublicKey == null)
            {
                // The certificate is read from the assembly file on disk, the same way as for the
                // files being checked.
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                X509Certificate certificate = GetCertificate(assemblyPath);
                if (certificate == null)
                {
                    // Returns without caching, so the field stays null and the next call reads the
                    // file again.
                    return null;
                }

                executingAssemblyPublicKey = certificate.GetPublicKeyString();
            }
            return executingAssemblyPublicKey;
        }

        /// <summary>
        /// Creates a certificate from the given file.
        /// </summary>
        /// <param name="file">The file containing the certificates.</param>
        /// <returns>The certificate attached to the file.</returns>
        private X509Certificate GetCertificateFromFile(string file)
        {
            // Unlike GetCertificate, this does not catch CryptographicException. Both callers run
            // it only after IsSignatureValid has passed.
            return new X509Certificate(file);
        }

        /// <summary>
        /// Checks if the file has a valid wintrust-signature
        /// </summary>
        /// <param name="file">The file to check.</param>
        /// <returns>True if valid, otherwise false.</returns>
        private bool IsSignatureValid(string file)
        {
            // Filled by the native call with the error it saw; it is used only in the log entry.
            int lastError = 0;
            uint trustResult = WinVerifyTrustNativeMethods.WinVerifyTrust(file, ref lastError);
            // Zero is success. Any other code rejects the file after an Error entry holding the
            // code, lastError and the path is written under the source name shown.
            if (trustResult != 0u)
            {
                EventLog.WriteEntry("Dalrotia File Signature Verification", string.Format("WinVerifyTrust failed with error code {0} (last error: {1}) for file {2}", trustResult, lastError, file), EventLogEntryType.Error);
                return false;
            }
            return true;
        }
    }
}
