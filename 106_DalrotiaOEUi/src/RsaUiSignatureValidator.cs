/*
 * Checks that files on disk carry a valid RSA signature over their SHA-512 hash, with the
 * signature kept as base64 text in a separate file. The constructor builds one PKCS#1 deformatter
 * from the embedded public key, and every Validate overload reaches the two-path overload, which
 * hashes the file, decodes the signature and asks the deformatter to compare them. A failed
 * comparison throws SignatureValidationFailedException. A badly formed signature file is logged
 * and, when a tracker was supplied, reported line by line before the error is rethrown.
 */
using IEventTracker = Dalrotia.Mixpanel.IEventTracker;
using Dalrotia.Mixpanel;
using Dalrotia.OE.Ui.CertificateTools;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Dalrotia.OE.Ui
{
    public interface ISignatureValidator
    {
        void Validate(string fileName);
        void Validate(string filePath, string signatureFilePath);
        void Validate(List<string> files);
    }

    public class RsaUiSignatureValidator : ISignatureValidator
    {
        private readonly IEventTracker eventTracker;
        /// <summary>
        /// Created once in the constructor and shared by every Validate call, so the key and hash
        /// choice are fixed for the instance's lifetime.
        /// </summary>
        private readonly RSAPKCS1SignatureDeformatter rsaDeformatter;

        private readonly byte[] exponent =
        {
            1, 0, 1
        };

        private readonly byte[] modulus =
        {
            // Placeholder: 2048-bit RSA public key modulus (big-endian)
            0
        };

        /// <summary>
        /// A single SHA-512 instance is reused for every file, so concurrent Validate calls on one
        /// validator share its hashing state.
        /// </summary>
        private readonly HashAlgorithm sha512 = SHA512.Create();

        public RsaUiSignatureValidator(IEventTracker eventTracker = null)
        {
            this.eventTracker = eventTracker;
            var rsa = new RSACryptoServiceProvider(2048);
            // The imported public parameters replace the key generated by the 2048-bit
            // constructor, so only the embedded modulus and exponent are used for verification.
            rsa.ImportParameters(new RSAParameters
            {
                Modulus = modulus,
                Exponent = exponent
            });
            rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
            // Must name the same algorithm GetHashValue uses, or a correct signature will not
            // match the digest.
            rsaDeformatter.SetHashAlgorithm("SHA512");
        }

        public void Validate(string filePath)
        {
            // For example, "ui.dll" is checked against "ui.dll.sig".
            Validate(filePath, filePath + ".sig");
        }

        // The signature file is named by the caller (UiCore's copy of this class, 023, has the same overload).
        public void Validate(string filePath, string signatureFilePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            if (filePath == string.Empty)
            {
                throw new ArgumentException("Argument cannot be empty string.", "filePath");
            }

            var cert = new AuthenticodeVerifier();
            // No check is done at all unless the running assembly carries an Authenticode
            // signature, and in that case the method just returns.
            if (!cert.IsExecutingAssemblySigned())
                return;

            if (!rsaDeformatter.VerifySignature(GetHashValue(filePath), GetSignature(signatureFilePath)))
            {
                throw new SignatureValidationFailedException(filePath, "Invalid signature! File:" + filePath);
            }
        }

        public void Validate(List<string> files)
        {
            // Each file is validated with the ".sig" naming, and the first failure stops the loop
            // because its exception propagates.
            if (files == null || files.Count == 0)
            {
                throw new ArgumentException("Validate does not accept null or empty list for files argument!");
            }

            foreach (var file in files)
            {
                Validate(file);
            }
        }
        
        private byte[] GetSignature(string fileName)
        {
            string input = null;
            try
            {
                // Only a FormatException from decoding is caught here, so a missing or unreadable
                // file propagates unchanged, and throw keeps the original stack.
                input = File.ReadAllText(fileName);
                return Convert.FromBase64String(input);
            }
            catch (FormatException exception)
            {
                LoggerFacade.GetCurrentClassLogger()
                    .Debug("Retrieving signature failed due to: " + exception.Message);

                TrackFormatException(fileName, input);

                throw;
            }
        }

        private void TrackFormatException(string fileName, string base64Input)
        {
            if (eventTracker != null)
            {
                var props = new Dictionary<string, object>()
                {
                    {"File", Path.GetFileName(fileName)},
                    {"Chars", base64Input.Length}
                };
                using (var reader = new StringReader(base64Input))
                {
                    string line;
                    int i = 1;
                    while ((line = reader.ReadLine()) != null)
                    {
                        props.Add("Line "+i, line);
                        i++;
                    }
                }
               
                // The returned task is not awaited, so GetSignature rethrows without waiting for
                // the report.
                eventTracker.TrackEventAsync("Launcher Ui Signature Base64 Error", props);
            }
        }

        private byte[] GetHashValue(string fileName)
        {
            try
            {
                return sha512.ComputeHash(File.ReadAllBytes(fileName));
            }
            catch (Exception exception)
            {
                LoggerFacade.GetCurrentClassLogger()
                    .Debug("Hash computation failed due to: " + exception.Message);
                // Any read or hashing error gives a zero-length array instead of an exception, and
                // the message goes only to the debug log.
                return new byte[0];
            }
        }
    }
}
