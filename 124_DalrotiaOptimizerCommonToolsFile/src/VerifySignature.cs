/*
 * Decides whether a file is intact and signed under one specific two-level certificate chain.
 * IsNotModifiedAvFile first runs the native trust check in CheckFileNotModified and only then the
 * chain pinning in CheckDalrotiaSignature. CheckDalrotiaSignature builds an X509 chain under an
 * online or offline revocation policy. It then matches the first element by a SHA-1 digest of its
 * subject name and its serial, and the second element by the same pair plus the CA flag and its
 * subject key identifier. GetSHAHash and GetExtensions serve those comparisons, and no state is
 * kept between calls.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// All members are static and the class has no fields, so each call starts from scratch.
    /// </summary>
    internal class VerifySignature
    {
        /// <summary>
        /// Selects the chain policy in CheckDalrotiaSignature: Online fetches revocation data over
        /// the network for the entire chain with a 10 second timeout, Offline uses only locally
        /// available data and leaves the root out.
        /// </summary>
        public enum RevocationMode
        {
            Online,
            Offline
        }

        /// <summary>
        /// Checks that file is not modified and signed with dalrotia primary and secondary certificate
        /// </summary>
        /// <param name="file">file to be verified</param>
        /// <param name="revocationMode">checks certificate revocation</param>
        /// <returns>True if file is valid</returns>
        public static bool IsNotModifiedAvFile(string file, RevocationMode revocationMode = RevocationMode.Online)
        {
            // The && short-circuits, so the certificate pinning runs only after the native trust
            // check has returned success.
            if (CheckFileNotModified(file) && CheckDalrotiaSignature(file, revocationMode))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks that file is signed with dalrotia primary and secondary certificate
        /// </summary>
        /// <param name="file">file to be verified</param>
        /// <param name="revocationMode">Checks current state of certificate</param>
        /// <returns>True if file is valid</returns>
        public static bool CheckDalrotiaSignature(string file, RevocationMode revocationMode = RevocationMode.Online)
        {
            // Pinned values for the first chain element: a SHA-1 digest of its Subject string
            // encoded as UTF-8, and the byte array GetSerialNumber returns.
            byte[] dalrotiaCertSubjectHash = { 148, 05, 111, 21, 236, 215, 156, 241, 92, 154, 72, 146, 199, 125, 136, 65, 22, 55, 228, 215 };
            byte[] dalrotiaCertSerialNumber = { 119, 213, 154, 108, 254, 195, 127, 242, 102, 184, 210, 56, 242, 31, 151, 84 };

            byte[] verisignSubKeyId = { 207, 153, 169, 234, 123, 38, 244, 75, 201, 142, 143, 215, 240, 5, 38, 239, 227, 210, 167, 157 };

            byte[] verisignCertSubjectHash = {191, 214, 125, 177, 108, 114, 59, 40, 167, 173, 120, 247, 253, 149, 131, 121, 77, 131, 33, 242};
            byte[] verisignCertSerialNumber = { 199, 51, 75, 212, 201, 150, 237, 134, 26, 252, 86, 37, 170, 229, 0, 82 };
            
            try
            {
                // Any exception from loading the certificate, building the chain or the extension
                // cast below is caught at the end and yields false.
                var certificate = new X509Certificate2(file);
                var chain = new X509Chain();

                X509ChainPolicy policy = new X509ChainPolicy();
                if (revocationMode == RevocationMode.Online)
                {
                    policy.RevocationFlag = X509RevocationFlag.EntireChain;
                    policy.RevocationMode = X509RevocationMode.Online;
                    policy.UrlRetrievalTimeout = (TimeSpan.FromSeconds(10));
                }
                else
                {
                    policy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                    policy.RevocationMode = X509RevocationMode.Offline;
                }
                chain.ChainPolicy = policy;

                // Both conditions must hold: Build returning true and an empty status array, so
                // any reported status flag rejects the file.
                if (chain.Build(certificate) && (chain.ChainStatus.Length == 0))
                {
                    // i counts elements that have passed so far; element 0 is the signer, element
                    // 1 its issuer, and later elements are accepted without checks.
                    var i = 0;
                    foreach (X509ChainElement chainElement in chain.ChainElements)
                    {
                        if (i == 0)
                        {
                            // dalrotia certificate
                            if (GetSHAHash(Encoding.UTF8.GetBytes(chainElement.Certificate.Subject)).SequenceEqual(dalrotiaCertSubjectHash) && chainElement.Certificate.GetSerialNumber().SequenceEqual(dalrotiaCertSerialNumber))
                            {
                                i++;
                                continue;
                            }
                            PrintChainStatusInfo(chain.ChainStatus, "Dalrotia cert DN name / Serial does not match! (" + chainElement.Certificate.Subject + " / " + chainElement.Certificate.SerialNumber + ")");
                            return false;
                        }
                        else if (i == 1)
                        {
                            // verisign certificate
                            if (!GetSHAHash(Encoding.UTF8.GetBytes(chainElement.Certificate.Subject)).SequenceEqual(verisignCertSubjectHash) || !chainElement.Certificate.GetSerialNumber().SequenceEqual(verisignCertSerialNumber))
                            {
                                PrintChainStatusInfo(chain.ChainStatus, "VeriSign cert DN name / Serial does not match! (" + chainElement.Certificate.Subject + " / " + chainElement.Certificate.SerialNumber + ")");
                                return false;
                            }

                            var extensions = GetExtensions(chainElement.Certificate);
                            if ((!extensions.ContainsKey("2.5.29.19") || !((X509BasicConstraintsExtension)extensions["2.5.29.19"]).CertificateAuthority))
                            {
                                PrintChainStatusInfo(chain.ChainStatus, "Issuer of Dalrotia cert is NO CA! (" + chainElement.Certificate.Subject + ")");
                                return false;
                            }

                            if (extensions.ContainsKey("2.5.29.14"))
                            {
                                var extension = extensions["2.5.29.14"];
                                // RawData is the DER-encoded OCTET STRING: byte 0 is the tag and
                                // byte 1 the length, so for a 20-byte key id RawData[1] is 20 and
                                // bytes 2 to 21 are copied for the comparison.
                                var bytes = new byte[(int)extension.RawData[1]];
                                Array.Copy(extension.RawData, 2, bytes, 0, bytes.Length);

                                if (bytes.SequenceEqual(verisignSubKeyId))
                                {
                                    i++;
                                    continue;
                                }

                                PrintChainStatusInfo(chain.ChainStatus, "Could not verify VeriSign cert subject key identifier! (" + chainElement.Certificate.Subject + ")");
                            }
                            else
                            {
                                PrintChainStatusInfo(chain.ChainStatus, "VeriSign cert extension 'subject key id' not found in cert! (" + chainElement.Certificate.Subject + ")");
                            }
                            return false;
                        }
                        i++;
                    }

                    // Reached only when no element returned early; i is 2 or more only if the
                    // chain had at least two elements and both matched, so a matching one-element
                    // chain ends here with i equal to 1 and returns false.
                    if (i > 1)
                        return true;
                }
                else
                {
                    PrintChainStatusInfo(chain.ChainStatus, "Chain.Build failed");
                }
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static void PrintChainStatusInfo(X509ChainStatus[] x509ChainStatus, String info)
        {
        }

        /// <summary>
        /// Used for the subject name comparisons; a new SHA-1 provider is created on each call.
        /// </summary>
        internal static byte[] GetSHAHash(byte[] data)
        {
            SHA1CryptoServiceProvider sha1CryptoService = new SHA1CryptoServiceProvider();
            return sha1CryptoService.ComputeHash(data);
        }

        internal static Dictionary<string, X509Extension> GetExtensions(X509Certificate2 cert)
        {
            var listExtensions = new Dictionary<string, X509Extension>();
            try
            {
                var enumerator = cert.Extensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var ext = enumerator.Current;
                    listExtensions.Add(ext.Oid.Value, ext);
                }
            }
            catch (Exception)
            {
            }

            return listExtensions;
        }

        public static bool CheckFileNotModified(string file)
        {
            var errorCode = 0;
            // errorCode is passed by reference but not read afterwards; only a zero return value
            // counts as unmodified.
            return WinVerifyTrustNativeMethods.WinVerifyTrust(file, ref errorCode) == 0;
        }
    }
}
