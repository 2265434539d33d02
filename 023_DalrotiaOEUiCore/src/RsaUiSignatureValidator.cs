/*
 * Checks files against detached RSA signatures. Each file's SHA-512 hash is compared with a
 * base64-encoded PKCS#1 signature read from a companion file, using a public key built into the
 * class. Verification is skipped entirely when the running assembly has no Authenticode
 * certificate. Failures surface as exceptions: argument errors, SignatureValidationFailedException
 * for a mismatch, or the format exception of a malformed signature file, which is also reported to
 * the optional event tracker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Dalrotia.OE.UiCore.CertificateTools;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.Mixpanel;

namespace Dalrotia.OE.UiCore
{
    public class RsaUiSignatureValidator : ISignatureValidator
    {
        private readonly Mixpanel.IEventTracker eventTracker;
        private readonly RSAPKCS1SignatureDeformatter rsaDeformatter;
        private readonly byte[] exponent = { 1, 0, 1 }; // = 65537
        private readonly byte[] modulus = new byte[256]; // placeholder: 2048-bit RSA public key modulus
        private readonly HashAlgorithm sha512 = SHA512.Create();
        /// <summary>
        /// The tracker is optional. With null, base64 errors are still logged and rethrown but not
        /// reported.
        /// </summary>
        public RsaUiSignatureValidator(IEventTracker eventTracker = null)
        {
            this.eventTracker = eventTracker;
            var rsaCsp = new RSACryptoServiceProvider(2048);
            // Only the public modulus and exponent are imported, replacing the generated key pair,
            // so this provider can verify but not sign.
            rsaCsp.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });

            rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsaCsp);
            // Must match the hash computed in GetHashValue, because the deformatter checks the
            // signature against a SHA-512 digest.
            rsaDeformatter.SetHashAlgorithm("SHA512");
        }


        /// <summary>
        /// Null and empty paths are rejected before the signing check, so argument errors surface
        /// even in unsigned builds.
        /// </summary>
        public void Validate(string filePath, string signatureFilePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (signatureFilePath == null)
            {
                throw new ArgumentNullException("signatureFilePath");
            }
            if (filePath == string.Empty)
            {
                throw new ArgumentException("Argument cannot be empty string.", "filePath");
            }
            if (signatureFilePath == string.Empty)
            {
                throw new ArgumentException("Argument cannot be empty string.", "signatureFilePath");
            }

            // Skip signature-check when the executing assembly is not signed
            var currentExecutable = Assembly.GetExecutingAssembly().Location;
            if (AuthenticodeVerifier.GetCertificate(currentExecutable) == null)
            {
                return;
            }

            if (!rsaDeformatter.VerifySignature(GetHashValue(filePath), GetSignature(signatureFilePath)))
            {
                throw new SignatureValidationFailedException(filePath, "Invalid signature! File:" + filePath);
            }
        }

        /// <summary>
        /// The signature is expected next to the file with .sig appended, so ui.zip is checked
        /// against ui.zip.sig.
        /// </summary>
        public void Validate(string filePath)
        {
            Validate(filePath, $"{filePath}.sig");
        }

        /// <summary>
        /// Files are checked in order, and the first failure throws and leaves the later files
        /// unchecked.
        /// </summary>
        public void Validate(List<string> files)
        {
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
            // A missing or unreadable signature file throws from ReadAllText and is not caught
            // here.
            var base64Text = File.ReadAllText(fileName);
            try
            {
                return Convert.FromBase64String(base64Text);
            }
            catch (FormatException e)
            {
                LoggerFacade.GetCurrentClassLogger().Debug($"Retrieving signature failed due to: {e.Message}");
                TrackFormatException(fileName, base64Text);
                throw;
            }
        }

        private void TrackFormatException(string fileName, string base64Input)
        {
            if (eventTracker != null)
            {
                var customArguments = new Dictionary<string, object>
                {
                    {"File", Path.GetFileName(fileName)},
                    {"Chars", base64Input.Length}
                };
                using (var reader = new StringReader(base64Input))
                {
                    string line;
                    int currentLine = 1;
                    while ((line = reader.ReadLine()) != null)
                    {
                        customArguments.Add("Line " + currentLine, line);
                        currentLine++;
                    }
                }
                eventTracker.TrackEventAsync("Launcher Ui Signature Base64 Error", customArguments);
            }
        }
        /// <summary>
        /// Any exception while reading or hashing the file is logged at debug level and replaced by
        /// an empty array, which is then passed to VerifySignature.
        /// </summary>
        private byte[] GetHashValue(string fileName)
        {
            try
            {
                return sha512.ComputeHash(File.ReadAllBytes(fileName));
            }
            catch (Exception e)
            {
                LoggerFacade.GetCurrentClassLogger().Debug($"Hash computation failed due to: {e.Message}");
                return new byte[] {};
            }
        }
    }
}
