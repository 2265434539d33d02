/*
 * Checks a file in two stages. CheckFileNotModified accepts only a WinVerifyTrust result of
 * exactly 0. CheckDalrotiaSignature builds an X.509 chain for the file's signer certificate under
 * an online or offline revocation policy and then pins the first two chain elements. It compares a
 * SHA-1 hash of each element's subject string and its serial number bytes with built-in values,
 * and for the issuer it also requires a CA basic constraint and a matching subject key identifier.
 * IsNotModifiedAvFile runs the chain check only after the first stage passes. Any exception during
 * the chain check ends in false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication
{
    internal class VerifySignature
    {
        /// <summary>
        /// Chooses the revocation policy that CheckDalrotiaSignature applies when it builds the
        /// chain.
        /// </summary>
        public enum RevocationMode
        {
            Online,
            Offline
        } ;

        /// <summary>
        /// Check if file is unmodified and has a valid AV certificate
        /// </summary>
        /// <returns>True if file is valid</returns>
        public static bool IsNotModifiedAvFile(string file, RevocationMode revocationMode = RevocationMode.Online)
        {
            // The chain is built, and may go online, only for files that WinVerifyTrust reports as
            // trusted.
            if (CheckFileNotModified(file))
            {
                if (CheckDalrotiaSignature(file, revocationMode))
                    return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Check if file is signed as Dalrotia file
        /// </summary>
        /// <returns>True if file contains original AV signature</returns>
        public static bool CheckDalrotiaSignature(string file, RevocationMode revocationMode = RevocationMode.Online)
        {
            // Authenticode certificate: SHA1 hash of the subject name
            byte[] DalrotiaSubjekt =
                {
                    0x94, 0x05, 0x6f, 0x15, 0xec, 0xd7, 0x9c, 0xf1, 0x5c, 0x9a, 0x48, 0x92, 0xc7, 0x7d, 0x88, 0x41,
                    0x16,
                    0x37, 0xe4, 0xd7
                };
            // Compared byte for byte, in array order, with GetSerialNumber() of the first chain
            // element.
            byte[] DalrotiaSerial =
                {
                    0x77, 0xd5, 0x9a, 0x6c, 0xfe, 0xc3, 0x7f, 0xf2, 0x66, 0xb8, 0xd2, 0x38, 0xf2, 0x1f, 0x97, 0x54
                }; // Serial number: 77d59a6cfec37ff266b8d238f21f9754

            // VeriSign (Intermediate certificate):
            byte[] VeriSignSubject =
                {
                    0xbf, 0xd6, 0x7d, 0xb1, 0x6c, 0x72, 0x3b, 0x28, 0xa7, 0xad, 0x78, 0xf7, 0xfd, 0x95, 0x83, 0x79, 0x4d, 0x83, 0x21, 0xf2
                };
            // Compared byte for byte with GetSerialNumber() of the second chain element.
            byte[] VeriSignSerial =
                {
                    0xc7, 0x33, 0x4b, 0xd4, 0xc9, 0x96, 0xed, 0x86, 0x1a, 0xfc, 0x56, 0x25, 0xaa, 0xe5, 0x00, 0x52
                };

            // Authority Key ID
            byte[] VeriSignSubjectKeyID =
                {
                    0xcf, 0x99, 0xa9, 0xea, 0x7b, 0x26, 0xf4, 0x4b, 0xc9, 0x8e, 0x8f, 0xd7, 0xf0, 0x05, 0x26, 0xef,
                    0xe3,
                    0xd2, 0xa7, 0x9d
                };

            // Any exception in this block, for example from a file without a signer certificate,
            // is swallowed and leads to the final return false.
            try
            {
                var bCertificate = new X509Certificate2(file);
                var chain = new X509Chain();

                //test where the certificate was signed
                var policy = new X509ChainPolicy();

                // gets its certificates from the Internet if have a revocation controls.
                // "X509RevocationMode.Online" is the default revocation mode. So this code
                // is here mostly for clarity.
                if (revocationMode == RevocationMode.Online)
                {
                    // Online mode checks revocation for every element including the root, and each
                    // URL fetch may wait up to 10 seconds.
                    policy.RevocationFlag = X509RevocationFlag.EntireChain;
                    policy.RevocationMode = X509RevocationMode.Online;
                    policy.UrlRetrievalTimeout = TimeSpan.FromSeconds(10);
                }
                else //OFFLINE
                {
                    // Offline mode uses only locally cached revocation data and skips the root.
                    policy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                    policy.RevocationMode = X509RevocationMode.Offline;
                }

                chain.ChainPolicy = policy;

                var chainRet = chain.Build(bCertificate);
                // Any entry in ChainStatus rejects the file, even when Build returned true. This
                // includes entries saying revocation could not be checked, which can happen
                // offline when no cached data exists.
                if ((false == chainRet) || (chain.ChainStatus.Length != 0))
                {
                    PrintChainStatusInfo(chain.ChainStatus, "Chain.Build failed");
                    return false;
                }

                // Chain elements run from the signing certificate at index 0 up toward the root.
                // idx both selects which element to pin and counts how many were seen.
                var idx = 0;
                foreach (var element in chain.ChainElements)
                {
                    switch (idx)
                    {
                        case 0: // Authenticode certificate
                            {
                                // The subject string is UTF-8 encoded and SHA-1 hashed to 20
                                // bytes. Both that hash and the serial number must equal the
                                // pinned values.
                                var issuerName = GetSHAHash(Encoding.UTF8.GetBytes(element.Certificate.Subject));
                                if (
                                    !issuerName.SequenceEqual(DalrotiaSubjekt) ||
                                    !element.Certificate.GetSerialNumber().SequenceEqual(DalrotiaSerial))
                                {
                                    PrintChainStatusInfo(chain.ChainStatus,
                                        "Dalrotia cert DN name / Serial does not match! (" + element.Certificate.Subject + " / " + element.Certificate.SerialNumber + ")");
                                    return false;
                                }
                                break;
                            }
                        case 1: // Intermediate certificate (issuer)
                            {
                                // The issuer at index 1 is pinned the same way, against its own
                                // subject hash and serial number.
                                var issuerName = GetSHAHash(Encoding.UTF8.GetBytes(element.Certificate.Subject));
                                if (
                                    !issuerName.SequenceEqual(VeriSignSubject) ||
                                    !element.Certificate.GetSerialNumber().SequenceEqual(VeriSignSerial)
                                    )
                                {
                                    PrintChainStatusInfo(chain.ChainStatus,
                                        "VeriSign cert DN name / Serial does not match! (" + element.Certificate.Subject + " / " + element.Certificate.SerialNumber + ")");
                                    return false;
                                }

                                var extensions = GetExtensions(element.Certificate);
                                if (
                                    !extensions.ContainsKey("2.5.29.19") ||
                                    ((X509BasicConstraintsExtension) extensions["2.5.29.19"]).CertificateAuthority !=
                                    true)
                                {
                                    PrintChainStatusInfo(chain.ChainStatus, "Issuer of Dalrotia cert is NO CA! (" + element.Certificate.Subject + ")");
                                    return false;
                                }

                                if (extensions.ContainsKey("2.5.29.14"))
                                {
                                    var ext = extensions["2.5.29.14"];
                                    // RawData holds a DER OCTET STRING: a tag byte, a length byte,
                                    // then the identifier. For a 20-byte identifier, RawData is 22
                                    // bytes long, RawData[1] is 20, and the copy starts at offset
                                    // 2. This reading only fits single-byte lengths.
                                    var ski = new byte[ext.RawData[1]];
                                    Array.Copy(ext.RawData, 2, ski, 0, ski.Length);

                                    if (!ski.SequenceEqual(VeriSignSubjectKeyID))
                                    {
                                        PrintChainStatusInfo(chain.ChainStatus,
                                            "Could not verify VeriSign cert subject key identifier! (" + element.Certificate.Subject + ")");
                                        return false;
                                    }
                                }
                                else
                                {
                                    PrintChainStatusInfo(chain.ChainStatus,
                                        "VeriSign cert extension 'subject key id' not found in cert! (" + element.Certificate.Subject + ")");
                                    return false;
                                }

                                break;
                            }
                    }
                    // Elements above index 1, such as the root, are only counted and never pinned.
                    idx++;
                }

                // Requires at least two elements, so a chain with only the signing certificate,
                // such as a self-signed one, ends in false.
                if (idx > 1) // make sure that at least the certificate and its issuer were checked
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Reached after an exception or when the chain had fewer than two elements.
            return false;
        }

        private static void PrintChainStatusInfo(X509ChainStatus[] x509ChainStatus, string info)
        {
        }

        internal static byte[] GetSHAHash(byte[] data)
        {
            var sha1 = new SHA1CryptoServiceProvider();
            // SHA-1 always yields 20 bytes, the length of the pinned subject hashes.
            return sha1.ComputeHash(data);
        }

        internal static Dictionary<string, X509Extension> GetExtensions(X509Certificate2 cert)
        {
            var retVal = new Dictionary<string, X509Extension>();
            try
            {
                foreach (X509Extension x509Extension in cert.Extensions)
                {
                    // Add throws on a repeated OID. The catch below then returns only the
                    // extensions gathered before that point.
                    retVal.Add(x509Extension.Oid.Value, x509Extension);
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Check if file unmodified via WinVerifyTrust call
        /// </summary>
        /// <returns>True if hash from file is ok</returns>
        public static bool CheckFileNotModified(string file)
        {
            var lastError = 0;
            var retValue = WinVerifyTrustNativeMethods.WinVerifyTrust(file, ref lastError);
            // Only exactly 0 counts. An expired-certificate result, which AuthenticodeVerifier
            // tolerates, fails here.
            return retValue == 0;
        }
    }
}
