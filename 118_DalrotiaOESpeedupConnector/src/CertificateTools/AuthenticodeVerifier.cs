/*
 * Decides whether a file on disk, or the executable behind a running process, carries an
 * acceptable Authenticode signature. Each check first validates the signature through
 * WinVerifyTrustNativeMethods. It then reads the signer certificate and compares its public key
 * string with a list of accepted keys, reporting the first failing step as an
 * AuthenticodeVerificationResult. The public checks run only when the executing assembly itself
 * carries a readable certificate; otherwise they report success without touching the file. The
 * executing assembly's signed state and public key are computed lazily and cached in instance
 * fields, so one instance reuses them across calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrotia.OE.SpeedupConnector.CertificateTools
{
    internal class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        /// <summary>
        /// Null until the first IsExecutingAssemblySigned call; after that it holds the cached
        /// answer, including false, so the signed state is decided at most once per instance.
        /// </summary>
        private bool? executingAssemblySigned;
        /// <summary>
        /// Cached public key string of the executing assembly's certificate; it stays null while no
        /// certificate could be read, so later lookups try again.
        /// </summary>
        private string executingAssemblyPublicKey;

        /// <summary>
        /// Public key strings accepted as Dalrotia signers. They are compared by exact string
        /// equality with X509Certificate.GetPublicKeyString output, so entries must match that hex
        /// form and letter case.
        /// </summary>
        private static readonly List<string> TrustedDalrotiaCertificates = new List<string>
        {
            "3082010A0282010100C876D2B6CB80462E940846C9CB8D537DE363EC642BEE0D6DDA5AB888598B705E7AAB005D7868FE25880CB2F7979ABE5D6C97D517F3460BBA7050E31CE2B7B5BFC90071DC85DBFD6F17389E9EE40B22A7B3B569DDCC1E82F340C1B47F156A66646EB1AA89049DAF67611F7D347528262A6D4474AC05FB5F5B89407EB205D5C717CDF9A38218F1F3EABBAA799683809C25E36B6D7BA12A72E426992CBCE8A8B4C90386287475090AAB0CC8A0F28BF85F70B9A86782866A404664E8AF7513E522B88F7DF6686B40FCF1C8EB0FC61A7B4CF0211F6809A5C11FE8FE404AE2D72429E0D2F4D183F597FAEE8C0FA33F0E728ED64BD9E4963E8461EB73FFBFBEE5B269F10203010001",
            "3082010A0282010100BEDA58E6104CF53D7ECD277BF608D0E6A5CF8FB747791939C78247A49FF67594B25F124B56D0781CC8B18709C7F9F3A4474583759BE9D6999DB7BAD3828D34547A492D1A0FCE6B86A530F72D03DA448D2824B69F9FCD27CB2AAEACA814E14D562D0029B494036C1620DFFBA7C8FE5CEB49E011B4F92DC98118DA477E6928811FAF9BA68D9DC1D754C8D6FEC55ACD1C8E92E5D867FB1781D68E671BDEEDF4346D92548A23CDD7AEE39FC7FEB7FB7FD0BFB9D25E9863A5E652A324E5AFCB4C12FFF3A5C172D34E96F4119A9019A130B34D18CCF2781FC56955EED6066EDF700BA12C0AFE8262A84CCE0F3189E1482AE7FEB29C17CA1D765FCA331C10BF05D091710203010001",
            "3082010A0282010100A33ED469B1C48F0A3A03A3D772E7679A92C9C34542B2FA8E1A953C3A958A997CFDBF5858B237331B55F30F86ED006BDB235E48D8D90D1842F35E5F8CBD39BA79E790F15A375A000FD242374F0D0CCFA1BC542DAB4C2C63755DB2195779B1B19221C156E1A6E0E3393FD6BDFD528B61D969A4477F771B69DF095D3235C195A8570B1A99742188F68D82E3DF98E326601FBF87DE38CEF26CC568B63DDE6C028E336006AE016EE069947E22AB8F03C3ADCCB029C628A34B95A4274E111504A4ABA6E3856D1962221CF0EA08E6C48DA925BBC0AEC121CA3035B469AFAC971AFC109104ED5DB373EA8FC1897C65C67F5B2F764B8D52CB6E6B269965EEA948FEE7CDD10203010001",
            "3082010A0282010100960084627FF5E223FD6DB1366065617D805B2F89CF43BB1E487ACF2D8B59ABBA14C4C1C3B0AD7D58B1C5A02FA7514DD0362D30342E53146FD3CB4E17CAE05665A72EB7B4304D54F8CD73D1FFAF549CAD5503FA4795258276AB047B261ACAA07807D45B4FDC0FED9FDAE30A58A2F68646E8E64FC209AF701A770B26336F26D656310F852008C623F0622D8267F222966DC979BD5407DDF8DEAC091B591C57C6C34296C02C7E10928B59B2CC293E29D5699583CD571AC44E9B2BC110B249CEB1B10DCD0DCA02BE71B4923A105F5D4D7B94F67528C3E4E45C5F2E86F2EA117502F83E678121EE8922E9444D03B7F1551DA27293BCB3BBDC4CC0F2C3EA74FC8D82E50203010001",
            "3082010A0282010100B5F56BDBCD412B41B9E34A13D24E88A6D43122A038B9F88EA763788B03757D2116E6868F843F01DD20F340B728AB16D94D823BBB9004DF6E4882082ABB011A309DF1654C9739EC5679DB13C4527045BAAEFB5F047EB5C5FCC576A9504A79CD613D33D55B79A0862D2786DEFF7BF5B46E53C35994D4DE8F536D88AA83CF0A358E8DCA27C6D5FBBF1F474DC9D3841825092953F9A43CC871304EF5D3AA007A641FDABFD250618B72D73436B95D845932EA56094CB804029D5FFD70636D15791F165FF800200853D5CB0C430DA31B7C765A037ABBDFAC7AF14F6DD76D90BBA579CCED90B78694069ED3AD482EE597C9219550209094C54845A472B07D6EC11F3CAD0203010001",
            "3082010A02820101008AEE7EC5915682B1FE23DD9FDB872604F2D2067ED262C42890181B2F17144AA8A16786D11685755FB4EED2E938D3D19891DDDB0D3A0BAA8ACFB479703DC33EBB1DDB3DD46E1FDBBFAE15CDBEAF25D04E5221E110078249851C132CB4D1E927B9E9745792D705278CB293103A7DBFFCC32080C40B22FB39574195CBB7BCE6DD3EF792E73052C5F7D4D1A4FC915A084F2095DBDA7D6923B9F050C1A974E16C50E2C90B3658F86355376BB80104300DAA1418932E2A8EC8AA373FD490861ABF7A3F945156CA7649B885729515A90140223A66819A66E3CB9F7CA8B88534505BBF2365FD869B02F8F96EE8CA398121D67BD53ACE7A972BDD2524045E3BF7B4DCE82B0203010001",
            "3082010A0282010100E4A021FC28F082ABB75DD5A65D95BF958F274A97BD20DEF98D380C77152CF317AC32F4EA36204CA8DF34A4FCF410B40C2DAC75267F30323C93800F0532CC65CA561CC7DE04340EC61F0801A50D647C1B77F49D709CBBB57D19CCF81FC53C61C6960FA42A0394BE8C66042ED6C58101C353A653BCB91471109442C78632D5C8FA818EC511F2B8C39D8F7F030278BDA6DAF8D038B539A45F8A70794D7855DC4A1D675FD6C58A94A674AF0F8EC4B533B87F7B12BBAFFF60F6BE014900D74C1907F0049BD900395E2BC76211FAE6DC1134B8CE982190612E5D32B4C520EA2253D680FCAB0F247E525FE5EE9C1F71F470CED3192C32CDBC01DADD493D5586C7C172910203010001"
        };

        /// <summary>
        /// Extra accepted keys, reached only through GetValidPublicKeys;
        /// HasTrustworthyDalrotiaSignature never consults them.
        /// </summary>
        private static readonly List<string> TrustedThirdPartyCertificates = new List<string>
        {
            "3082010A0282010100E57C2F2D0CA9EC7AA834E04C3F7F490E0DB615AD1913DE528A26991571A962270737A5833082626C0BA3FD060D171406E6E0ADCC95960A205AA296E1E057303C5D629BC55D890CD034DFD9D8FA35EF11238BC0F9EB4AF439DA2F7110EB11B32C37A370E886173EEF2A46D08EC7B94800A137F1C7C8E7D21E6B4A2AF2C64C1D709F7CC368428E3CED811A52E33E32943D7E18F19BE44B5C11E4D6C3851E6C033073BCC9A8017D9DADD1F573F05B1A7B2F1F8B32BEB38EB53BD9F7FFF35FB3137C139357B8A05E359883A13434F2C5049FB9FE46170C91DFEF0F55F6ECCC39C96165A129EEBE11371BB76E4255C9CC35D152B303709C98349E2936A917195F0BBF0203010001",
            "3082010A0282010100E8AF5CA2200DF8287CBC057B7FADEEEB76AC28533F3ADB407DB38E33E6573FA551153454A5CFB48BA93FA837E12D50ED35164EEF4D7ADB137688B02CF0595CA9EBE1D72975E41B85279BF3F82D9E41362B0B40FBBE3BBAB95C759316524BCA33C537B0F3EB7EA8F541155C08651D2137F02CBA220B10B1109D772285847C4FB91B90B0F5A3FE8BF40C9A4EA0F5C90A21E2AAE3013647FD2F826A8103F5A935DC94579DFB4BD40E82DB388F12FEE3D67A748864E162C4252E2AAE9D181F0E1EB6C2AF24B40E50BCDE1C935C49A679B5B6DBCEF9707B280184B82A29CFBFA90505E1E00F714DFDAD5C238329EBC7C54AC8E82784D37EC6430B950005B14F6571C50203010001"
        };

        /// <summary>
        /// Loads the certificate from the given file for the executing-assembly lookup; a
        /// CryptographicException turns into null instead of propagating.
        /// </summary>
        internal static X509Certificate GetCertificate(string file)
        {
            try
            {
                return X509Certificate.CreateFromCertFile(file);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a fresh list on every call, with the Dalrotia keys first and then the third-party
        /// keys, so callers can change the result without touching the static lists.
        /// </summary>
        public IEnumerable<string> GetValidPublicKeys()
        {
            var validPublicKeys = new List<string>();

            validPublicKeys.AddRange(TrustedDalrotiaCertificates);
            validPublicKeys.AddRange(TrustedThirdPartyCertificates);

            return validPublicKeys;
        }

        public AuthenticodeVerificationResult VerifyDalrotiaSignature(string file)
        {
            // Same gate as VerifySignature; its answer is cached after the first call.
            if (IsExecutingAssemblySigned())
            {
                return HasTrustworthyDalrotiaSignature(file);
            }
            //Intentionally no signature check if executing assembly is not signed
            return new AuthenticodeVerificationResult(AuthenticodeError.Success);
        }

        /// <summary>
        /// Resolves the process image path first; any exception while reading it becomes
        /// ErrorCannotReadExecutablePath, and no signature check runs.
        /// </summary>
        public AuthenticodeVerificationResult VerifyDalrotiaSignature(Process process)
        {
            string executablePath;
            if (!TryGetExecutablePath(process, out executablePath))
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotReadExecutablePath);

            return VerifyDalrotiaSignature(executablePath);
        }

        /// <summary>
        /// Uses the same gate as VerifyDalrotiaSignature, but the accepted keys come from the
        /// caller. The executing assembly's own key passes here only if it is in validPublicKeys.
        /// </summary>
        public AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validPublicKeys)
        {
            if (!IsExecutingAssemblySigned())
            {
                //Intentionally no signature check if host assembly is not signed
                return new AuthenticodeVerificationResult(AuthenticodeError.Success);
            }
            return CheckTrustworthySignature(file, validPublicKeys);
        }

        public bool IsExecutingAssemblySigned()
        {
            if (!executingAssemblySigned.HasValue)
            {
                // A readable certificate with a non-null public key string counts as signed.
                executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }
            return executingAssemblySigned.Value;
        }

        /// <summary>
        /// The steps run in order and stop at the first failure: signature validation, certificate
        /// extraction, then key matching. Only a validation failure carries the native trust result
        /// and Win32 error, and an empty validPublicKeys always ends in ErrorUnknownSignature.
        /// </summary>
        internal AuthenticodeVerificationResult CheckTrustworthySignature(string file,
            IEnumerable<string> validPublicKeys)
        {
            uint trustCheckResult;
            int lastWin32Error;
            if (!IsSignatureValid(file, out trustCheckResult, out lastWin32Error))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotValidSignature)
                {
                    LastWin32Error = lastWin32Error,
                    TrustCheckResult = trustCheckResult
                };
            }
            var certificate = GetCertificateFromFile(file);
            if (certificate == null) { return new AuthenticodeVerificationResult(AuthenticodeError.ErrorEmptySignature); }
            if (!IsKnownSignature(certificate, validPublicKeys))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorUnknownSignature);
            }
            return new AuthenticodeVerificationResult(AuthenticodeError.Success);
        }

        /// <summary>
        /// Follows the same sequence as CheckTrustworthySignature. A certificate passes if its key
        /// is in TrustedDalrotiaCertificates or equals the executing assembly's own key, and a
        /// mismatch reports ErrorNotTrustworthySignature instead of ErrorUnknownSignature.
        /// </summary>
        internal AuthenticodeVerificationResult HasTrustworthyDalrotiaSignature(string file)
        {
            uint trustCheckResult;
            int lastWin32Error;
            if (!IsSignatureValid(file, out trustCheckResult, out lastWin32Error))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotValidSignature)
                {
                    LastWin32Error = lastWin32Error,
                    TrustCheckResult = trustCheckResult
                };
            }
            var certificate = GetCertificateFromFile(file);
            if (certificate == null) { return new AuthenticodeVerificationResult(AuthenticodeError.ErrorEmptySignature); }
            if (!IsKnownSignature(certificate, TrustedDalrotiaCertificates) &&
                !IsOwnCertificate(certificate.GetPublicKeyString()))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotTrustworthySignature);
            }
            return new AuthenticodeVerificationResult(AuthenticodeError.Success);
        }

        /// <summary>
        /// Catches every exception from the handle access or the native query, so callers get false
        /// and a null path instead.
        /// </summary>
        private static bool TryGetExecutablePath(Process process, out string executablePath)
        {
            try
            {
                executablePath = GetExecutablePath(process);
                return true;
            }
            catch
            {
                executablePath = null;
                return false;
            }
        }

        /// <summary>
        /// P/Invoke wrapper that turns a false return from QueryFullProcessImageName into a
        /// Win32Exception. SetLastError = true keeps the native error code available for that
        /// exception.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Win32 error code returned when the supplied buffer is too small for the path;
            /// GetExecutablePath retries on it.
            /// </summary>
            public const int ERROR_INSUFFICIENT_BUFFER = 122;

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageName")]
            static extern bool QueryFullProcessImageName([In] IntPtr hProcess, [In] int dwFlags,
                [Out] StringBuilder lpExeName, ref int lpdwSize);

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            public static void QueryFullProcessImageName(Process process, int flags, StringBuilder exeName, ref int size)
            {
                if (!QueryFullProcessImageName(process.Handle, flags, exeName, ref size))
                {
                    throw new System.ComponentModel.Win32Exception();
                }
            }
        }

        /// <summary>
        /// Grows the buffer until the path fits. It starts at 260 characters and doubles on
        /// ERROR_INSUFFICIENT_BUFFER, so attempts use 260, 520, 1040 and so on, while any other
        /// Win32 error propagates.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static string GetExecutablePath(Process process)
        {
            int capacity = 260;
            var builder = new StringBuilder();
            while (true)
            {
                builder.Capacity = capacity;
                try
                {
                    // Flags 0 requests the Win32 path format. On success the native call
                    // overwrites capacity with the number of characters written, excluding the
                    // terminator, which is why ToString(0, capacity) returns exactly the path.
                    NativeMethods.QueryFullProcessImageName(process, 0, builder, ref capacity);
                    return builder.ToString(0, capacity);
                }
                catch (System.ComponentModel.Win32Exception win32Exception)
                {
                    if (win32Exception.NativeErrorCode != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                        throw;
                    capacity *= 2;
                }
            }
        }
        
        /// <summary>
        /// Calls GetPublicKeyString for each candidate and compares with case-sensitive ordinal
        /// equality; an empty key list returns false.
        /// </summary>
        private static bool IsKnownSignature(X509Certificate certificate, IEnumerable<string> validPublicKeys)
        {
            return validPublicKeys.Any(trustedCertificate => trustedCertificate.Equals(certificate.GetPublicKeyString()));
        }

        /// <summary>
        /// Reads the certificate the file carries. A CryptographicException maps to null, which
        /// callers report as ErrorEmptySignature.
        /// </summary>
        private static X509Certificate GetCertificateFromFile(string file)
        {
            try
            {
                return new X509Certificate(file);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Any nonzero trust result is treated as invalid. lastWin32Error starts at 0 and is filled
        /// in by the native wrapper through its ref parameter.
        /// </summary>
        private static bool IsSignatureValid(string file, out uint trustCheckResult, out int lastWin32Error)
        {
            lastWin32Error = 0;
            trustCheckResult = WinVerifyTrustNativeMethods.WinVerifyTrust(file, ref lastWin32Error);
            //if trustCheckResult is 0 the file is signed and the trust is not expired
            if (trustCheckResult != 0x0) { return false; }
            return true;
        }

        /// <summary>
        /// Lets a file signed with the same certificate as the executing assembly pass the Dalrotia
        /// check even when its key is not in the static list. It returns false if either key is
        /// unavailable.
        /// </summary>
        private bool IsOwnCertificate(string publicKey)
        {
            var executingAssemblyPublicKey2 = GetExecutingAssemblyCertificatePublicKey();

            if (publicKey == null || executingAssemblyPublicKey2 == null)
            {
                return false;
            }

            return executingAssemblyPublicKey2.Equals(publicKey);
        }

        /// <summary>
        /// Only a non-null key is cached, so while the assembly has no readable certificate every
        /// call reads the assembly file again.
        /// </summary>
        private string GetExecutingAssemblyCertificatePublicKey()
        {
            if (executingAssemblyPublicKey != null) { return executingAssemblyPublicKey; }

            var certificate = GetCertificate(Assembly.GetExecutingAssembly().Location);
            if (certificate == null)
            {
                return null;
            }

            executingAssemblyPublicKey = certificate.GetPublicKeyString();
            return executingAssemblyPublicKey;
        }
    }
}
