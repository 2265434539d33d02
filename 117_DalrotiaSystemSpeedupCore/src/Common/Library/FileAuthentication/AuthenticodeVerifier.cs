/*
 * Decides whether to accept a file's Authenticode signature. Windows first checks the signature
 * through WinVerifyTrust, and the check tolerates an expired certificate chain. The signer
 * certificate's public key string is then compared, ignoring case, with a list of trusted keys:
 * either a list the caller passes in or the built-in list, and the built-in check can also fall
 * back to the key of the certificate that signed the running assembly. Both public verify methods
 * refuse everything unless the running assembly is itself signed. That answer and the assembly's
 * key are cached in instance fields after the first lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication
{
    internal class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        /// <summary>
        /// Each entry is a public key in the hexadecimal form that
        /// X509Certificate.GetPublicKeyString returns. Matching ignores case, so the lower-case
        /// entries match just like the upper-case ones.
        /// </summary>
        private static readonly List<string> TrustedDalrotiaCertificates = new List<string>
        {
            // 3rd generation
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010A0282010100C876D2B6CB80462E940846C9CB8D537DE363EC642BEE0D6DDA5A" +
            "B888598B705E7AAB005D7868FE25880CB2F7979ABE5D6C97D517F3460BBA7050E31CE2B" +
            "7B5BFC90071DC85DBFD6F17389E9EE40B22A7B3B569DDCC1E82F340C1B47F156A66646EB" +
            "1AA89049DAF67611F7D347528262A6D4474AC05FB5F5B89407EB205D5C717CDF9A38218" +
            "F1F3EABBAA799683809C25E36B6D7BA12A72E426992CBCE8A8B4C90386287475090AAB0C" +
            "C8A0F28BF85F70B9A86782866A404664E8AF7513E522B88F7DF6686B40FCF1C8EB0FC61A" +
            "7B4CF0211F6809A5C11FE8FE404AE2D72429E0D2F4D183F597FAEE8C0FA33F0E728ED64B" +
            "D9E4963E8461EB73FFBFBEE5B269F10203010001",
            // 2nd generation
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010A0282010100BEDA58E6104CF53D7ECD277BF608D0E6A5CF8FB747791939C782" +
            "47A49FF67594B25F124B56D0781CC8B18709C7F9F3A4474583759BE9D6999DB7BAD382" +
            "8D34547A492D1A0FCE6B86A530F72D03DA448D2824B69F9FCD27CB2AAEACA814E14D56" +
            "2D0029B494036C1620DFFBA7C8FE5CEB49E011B4F92DC98118DA477E6928811FAF9BA6" +
            "8D9DC1D754C8D6FEC55ACD1C8E92E5D867FB1781D68E671BDEEDF4346D92548A23CDD7" +
            "AEE39FC7FEB7FB7FD0BFB9D25E9863A5E652A324E5AFCB4C12FFF3A5C172D34E96F411" +
            "9A9019A130B34D18CCF2781FC56955EED6066EDF700BA12C0AFE8262A84CCE0F3189E1" +
            "482AE7FEB29C17CA1D765FCA331C10BF05D091710203010001",
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010A0282010100A33ED469B1C48F0A3A03A3D772E7679A92C9C34542B2FA8E1A95" +
            "3C3A958A997CFDBF5858B237331B55F30F86ED006BDB235E48D8D90D1842F35E5F8CBD3" +
            "9BA79E790F15A375A000FD242374F0D0CCFA1BC542DAB4C2C63755DB2195779B1B19221" +
            "C156E1A6E0E3393FD6BDFD528B61D969A4477F771B69DF095D3235C195A8570B1A99742" +
            "188F68D82E3DF98E326601FBF87DE38CEF26CC568B63DDE6C028E336006AE016EE069947" +
            "E22AB8F03C3ADCCB029C628A34B95A4274E111504A4ABA6E3856D1962221CF0EA08E6C48" +
            "DA925BBC0AEC121CA3035B469AFAC971AFC109104ED5DB373EA8FC1897C65C67F5B2F764" +
            "B8D52CB6E6B269965EEA948FEE7CDD10203010001",
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010A0282010100960084627FF5E223FD6DB1366065617D805B2F89CF43BB1E487A" +
            "CF2D8B59ABBA14C4C1C3B0AD7D58B1C5A02FA7514DD0362D30342E53146FD3CB4E17CAE" +
            "05665A72EB7B4304D54F8CD73D1FFAF549CAD5503FA4795258276AB047B261ACAA0780" +
            "7D45B4FDC0FED9FDAE30A58A2F68646E8E64FC209AF701A770B26336F26D656310F852" +
            "008C623F0622D8267F222966DC979BD5407DDF8DEAC091B591C57C6C34296C02C7E109" +
            "28B59B2CC293E29D5699583CD571AC44E9B2BC110B249CEB1B10DCD0DCA02BE71B4923" +
            "A105F5D4D7B94F67528C3E4E45C5F2E86F2EA117502F83E678121EE8922E9444D03B7F1" +
            "551DA27293BCB3BBDC4CC0F2C3EA74FC8D82E50203010001",
            
            // 1st generation
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010A0282010100b5f56bdbcd412b41b9e34a13d24e88a6d43122a038b9f88ea7" +
            "63788b03757d2116e6868f843f01dd20f340b728ab16d94d823bbb9004df6e488208" +
            "2abb011a309df1654c9739ec5679db13c4527045baaefb5f047eb5c5fcc576a9504" +
            "a79cd613d33d55b79a0862d2786deff7bf5b46e53c35994d4de8f536d88aa83cf0a3" +
            "58e8dca27c6d5fbbf1f474dc9d3841825092953f9a43cc871304ef5d3aa007a641f" +
            "dabfd250618b72d73436b95d845932ea56094cb804029d5ffd70636d15791f165ff8" +
            "00200853d5cb0c430da31b7c765a037abbdfac7af14f6dd76d90bba579cced90b786" +
            "94069ed3ad482ee597c9219550209094c54845a472b07d6ec11f3cad0203010001",
            
            // Old certificates from Dalrotia, before VeriSign
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010a02820101008aee7ec5915682b1fe23dd9fdb872604f2d2067ed262c4289018" +
            "1b2f17144aa8a16786d11685755fb4eed2e938d3d19891dddb0d3a0baa8acfb479703dc" +
            "33ebb1ddb3dd46e1fdbbfae15cdbeaf25d04e5221e110078249851c132cb4d1e927b9e9" +
            "745792d705278cb293103a7dbffcc32080c40b22fb39574195cbb7bce6dd3ef792e7305" +
            "2c5f7d4d1a4fc915a084f2095dbda7d6923b9f050c1a974e16c50e2c90b3658f863553" +
            "76bb80104300daa1418932e2a8ec8aa373fd490861abf7a3f945156ca7649b885729515" +
            "a90140223a66819a66e3cb9f7ca8b88534505bbf2365fd869b02f8f96ee8ca398121d67" +
            "bd53ace7a972bdd2524045e3bf7b4dce82b0203010001",
            // public key length=2048, alg=1.2.840.113549.1.1.1
            "3082010A0282010100E4A021FC28F082ABB75DD5A65D95BF958F274A97BD20DEF98D38" +
            "0C77152CF317AC32F4EA36204CA8DF34A4FCF410B40C2DAC75267F30323C93800F0532" +
            "CC65CA561CC7DE04340EC61F0801A50D647C1B77F49D709CBBB57D19CCF81FC53C61C6" +
            "960FA42A0394BE8C66042ED6C58101C353A653BCB91471109442C78632D5C8FA818EC5" +
            "11F2B8C39D8F7F030278BDA6DAF8D038B539A45F8A70794D7855DC4A1D675FD6C58A94" +
            "A674AF0F8EC4B533B87F7B12BBAFFF60F6BE014900D74C1907F0049BD900395E2BC762" +
            "11FAE6DC1134B8CE982190612E5D32B4C520EA2253D680FCAB0F247E525FE5EE9C1F71" +
            "F470CED3192C32CDBC01DADD493D5586C7C172910203010001"
        };

        /// <summary>
        /// Null means the running assembly has not been checked yet. Once it is set, even to false,
        /// it is reused for the lifetime of this instance.
        /// </summary>
        private bool? executingAssemblySigned;
        /// <summary>
        /// Set only when the running assembly's certificate could be read. While it stays null,
        /// every call to GetExecutingAssemblyCertificatePublicKey reads the assembly file again.
        /// </summary>
        private string executingAssemblyPublicKey;

        /// <summary>
        /// For a signed file, CreateFromCertFile yields the signer certificate. An unsigned or
        /// unreadable certificate throws CryptographicException and gives null here, while other
        /// exception types still reach the caller.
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

        /// <inheritdoc />
        public IEnumerable<string> GetValidPublicKeys()
        {
            // Copies the static list into a new list, so a caller that adds or removes keys on the
            // result leaves the built-in list unchanged.
            var trusted = new List<string>();
            trusted.AddRange(TrustedDalrotiaCertificates);
            return trusted;
        }

        /// <inheritdoc />
        public bool VerifyDalrotiaSignature(string file)
        {
            // Because of the short-circuit, the file itself is not examined at all when the
            // running assembly is unsigned.
            return IsExecutingAssemblySigned() && HasTrustworthyDalrotiaSignature(file);
        }

        /// <inheritdoc />
        public bool VerifySignature(string file, IEnumerable<string> validPublicKeys)
        {
			// First check whether this assembly is signed, so we can be sure that the verification will actually work.
			// If this assembly is not signed, we also do NOT allow any signatures.
			if (!IsExecutingAssemblySigned())
			{
				return false;
			}

			// Uses only the caller's keys: unlike the built-in check, there is no fallback to the
			// running assembly's own certificate.
			return HasTrustworthySignature(file, validPublicKeys);
		}

        /// <summary>
        /// The steps run in order (Windows signature check, certificate extraction, key match), and
        /// the first failure returns false. An empty key list makes Any return false, so no file
        /// passes.
        /// </summary>
        internal bool HasTrustworthySignature(string file, IEnumerable<string> validPublicKeys)
        {
            // check whether the signature is ok, including supporting anything Windows supports
            if (!IsSignatureValid(file))
            {
                return false;
            }

            // Returns null when no certificate can be read from the file, even though Windows
            // accepted its signature.
            var certificate = GetCertificateFromFile(file);
            if (certificate == null)
            {
                return false;
            }

            // compare the signature with the trusted signatures
            return IsKnownSignature(certificate, validPublicKeys);
        }

        /// <summary>
        /// Same steps as HasTrustworthySignature, but checked against the built-in key list, with
        /// the running assembly's own key as a second chance.
        /// </summary>
        internal bool HasTrustworthyDalrotiaSignature(string file)
        {
            if (!IsSignatureValid(file))
            {
                return false;
            }

            var certificate = GetCertificateFromFile(file);
            if (certificate == null)
            {
                return false;
            }

            // The || means IsOwnCertificate, and its error log entry, runs only when no built-in
            // key matched.
            return IsKnownSignature(certificate, TrustedDalrotiaCertificates) || IsOwnCertificate(certificate.GetPublicKeyString());
        }

        private bool IsKnownSignature(X509Certificate certificate, IEnumerable<string> validPublicKeys)
        {
            // The certificate's key string is recomputed for each entry and compared using
            // invariant culture while ignoring case.
            return validPublicKeys.Any(trustedCertificate => trustedCertificate.Equals(certificate.GetPublicKeyString(), StringComparison.InvariantCultureIgnoreCase));
        }

        private bool IsOwnCertificate(string publicKey)
        {
            // This error entry is written every time the built-in list misses, even when the
            // own-certificate comparison then succeeds.
            Log.Error(LogModule.General, "Unknown certificate, using own certificate");
            // also check whether the assembly that is calling this code is signed with the same certificate.
            // this way, modules can call our code without having to modify the allowed certificates, important for debug builds.
            var ownCert = GetExecutingAssemblyCertificatePublicKey();
            // A certificate without a key string, or a running assembly without a readable
            // certificate, is never treated as a match.
            if (publicKey == null || ownCert == null)
            {
                return false;
            }
            return ownCert.Equals(publicKey, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsExecutingAssemblySigned()
        {
            // The first call decides signedness by whether a key could be read from the running
            // assembly's file. A false result is cached too, so this is not retried.
            if (!executingAssemblySigned.HasValue)
            {
                executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }
            return executingAssemblySigned.Value;
        }

        private string GetExecutingAssemblyCertificatePublicKey()
        {
            if (executingAssemblyPublicKey == null)
            {
                var location = Assembly.GetExecutingAssembly().Location;
                // Reads the signer certificate of the assembly that contains this class, not the
                // one that called it.
                var certificate = GetCertificate(location);
                if (certificate == null)
                {
                    return null;
                }
                // Cached only on success, so a failed read leaves the field null and the next call
                // tries again.
                executingAssemblyPublicKey = certificate.GetPublicKeyString();
            }
            return executingAssemblyPublicKey;
        }

        private X509Certificate GetCertificateFromFile(string file)
        {
            X509Certificate result;
            try
            {
                // The X509Certificate constructor loads the signer certificate from the signed
                // file. A CryptographicException becomes null, while other exceptions propagate.
                result = new X509Certificate(file);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
            return result;
        }

        private bool IsSignatureValid(string file)
        {
            var lastError = 0;
            // Only the returned code decides the outcome. lastError is used just in the log
            // message.
            var result = WinVerifyTrustNativeMethods.WinVerifyTrust(file, ref lastError);
            // 0 is trusted
            // 0x800B0101 CERT_E_EXPIRED (the certificate chain failed due to an expired certificate)
            var isErrorExpectedToBeFixed =
                result != 0 &&
                result != 0x800B0101u;
            // A code of 0 passes, and so does 0x800B0101: for that code the flag is false and the
            // method returns true, so a file signed with an expired certificate still goes on to
            // the key comparison. Any other nonzero code is logged and rejected.
            if (isErrorExpectedToBeFixed)
            {
                var message = string.Format("WinVerifyTrust failed with error code {0} (last error: {1}) for file {2}", result, lastError, file);
                // The verdict is already false at this point. Writing the event log entry cannot
                // change it, because TryWriteEventLogEntry swallows its failures.
                TryWriteEventLogEntry("Dalrotia File Signature Verification", message, EventLogEntryType.Error);
                return false;
            }

            return true;
        }

        private void TryWriteEventLogEntry(string source, string message, EventLogEntryType type)
        {
            try
            {
                // Every exception is caught and ignored, so a logging failure never escapes from
                // the verification call.
                EventLog.WriteEntry(source, message, type);
            }
            catch (Exception)
            {
                // sometimes we don't have permissions to write events, even as administrator.
                return;
            }
        }
    }
}
