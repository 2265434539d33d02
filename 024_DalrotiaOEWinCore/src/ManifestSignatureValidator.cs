/*
 * Checks that the manifest's "data" string was signed with the manifest signing key. It hashes the
 * UTF-8 bytes of that string with SHA-512 and verifies the base64-decoded "signature" value as a
 * PKCS#1 RSA signature over the hash, using a public key built from the fixed modulus and
 * exponent. Every failure ends in false: a missing property, bad base64, a cryptographic error or
 * a signature that does not match. So callers get a plain yes or no. After a cryptographic error
 * it probes whether the platform can make SHA-512 RSA signatures at all, and uses the answer to
 * choose between a warning and an error in the log.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System.ComponentModel.Composition;
using ServiceStack.Text;
using System.Linq;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IManifestSignatureValidator))]
    public class ManifestSignatureValidator : IManifestSignatureValidator
    {
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        // Public exponent of the manifest signing key
        private readonly byte[] exponent = { 0x01, 0x00, 0x01 };

        // Placeholder: 2048-bit modulus of the manifest signing key
        private readonly byte[] modulus2048 = new byte[ModulusSize2048 / 8];

        /// <summary>
        /// Sizes the modulus array, 2048 / 8 = 256 bytes, and is also the bit count shown in the
        /// log messages.
        /// </summary>
        private const int ModulusSize2048 = 2048;

        public bool IsSignatureValid(JsonObject jsonManifestData)
        {
            try
            {
                var dataJson = GetDataFromManifest(jsonManifestData, "data");
                // Invalid base64 throws a FormatException, which the general catch below logs
                // before the method returns false.
                var signature = Convert.FromBase64String(GetSignatureFromManifest(jsonManifestData, "signature"));
                // The hash covers the exact characters of the data string, so any change to it,
                // even whitespace, gives a different hash and the check fails.
                var hash = GetSha512Hash(dataJson);

                if (ValidateKey(signature, hash, GetKeyInfo(modulus2048, exponent), ModulusSize2048))
                {
                    return true;
                }
            }
            catch (CryptographicException cryptographicException)
            {
                // The probe runs only after a cryptographic failure and only changes how the
                // failure is logged; the result stays false either way.
                if (!CanValidateSha512())
                {
                    logger.Value.Warn("{0}-bit signature validation is not possible on this system, the manifest is not accepted. {1}", ModulusSize2048, cryptographicException);
                }
                else
                {
                    logger.Value.Error(cryptographicException, "Not able to validate the {0}-bit manifest signature.", ModulusSize2048);
                }
            }
            catch (Exception exception)
            {
                logger.Value.Error(exception, "Not able to validate the {0}-bit manifest signature.", ModulusSize2048);
            }
            return false;
        }

        /// <summary>
        /// Imports the public key parameters into a provider, then checks the signature against the
        /// given hash. SetHashAlgorithm makes the check expect a SHA-512 digest inside the
        /// signature. A mismatch is logged with the key length and returns false.
        /// </summary>
        private bool ValidateKey(byte[] signedManifestHashValue, byte[] manifestHashValue, RSAParameters keyInfo, int keyLength)
        {
            using (var rsaKeys = new RSACryptoServiceProvider())
            {
                rsaKeys.ImportParameters(keyInfo);

                var deformatter = new RSAPKCS1SignatureDeformatter(rsaKeys);
                deformatter.SetHashAlgorithm("SHA512");
                if (deformatter.VerifySignature(manifestHashValue, signedManifestHashValue))
                {
                    return true;
                }
            }

            logger.Value.Error("{0}-bit signature of the manifestfile is not valid.", keyLength);
            return false;
        }

        private string GetDataFromManifest(JsonObject manifestData, string propertyName)
        {
            CheckManifestDataValid(manifestData, propertyName);
            // CheckManifestDataValid runs first, so First always finds a matching key here.
            return manifestData.First(m => m.Key == propertyName).Value;
        }

        private string GetSignatureFromManifest(JsonObject manifestData, string propertyName)
        {
            CheckManifestDataValid(manifestData, propertyName);
            return manifestData[propertyName];
        }

        /// <summary>
        /// Throws a plain Exception, which IsSignatureValid's general handler logs as an error
        /// before it returns false.
        /// </summary>
        private void CheckManifestDataValid(JsonObject manifestData, string propertyName)
        {
            if (!manifestData.ContainsKey(propertyName))
            {
                throw new Exception("Can not read the '" + propertyName +
                                    "' property from the manifestdata.");
            }
        }

        private byte[] GetSha512Hash(string input)
        {
            return SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
        }

        private RSAParameters GetKeyInfo(byte[] keyModulus, byte[] keyExponent)
        {
            return new RSAParameters()
            {
                Modulus = keyModulus,
                Exponent = keyExponent
            };
        }

        /// <summary>
        /// Signs the SHA-512 hash of a single zero byte with a freshly created RSA provider. Any
        /// exception along the way is taken to mean that this system cannot make SHA-512 RSA
        /// signatures.
        /// </summary>
        private bool CanValidateSha512()
        {
            try
            {
                using (var rsaKeys = new RSACryptoServiceProvider())
                {
                    byte[] hash;
                    using (var sha512 = SHA512.Create())
                    {
                        var test = new byte[0x1];
                        hash = sha512.ComputeHash(test);
                    }
                    var formatter = new RSAPKCS1SignatureFormatter(rsaKeys);
                    formatter.SetHashAlgorithm("SHA512");
                    formatter.CreateSignature(hash);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
