/*
 * Decodes a Base64 license string and writes the raw bytes to the path given at construction,
 * replacing any existing file. Bad input is reported as ArgumentException, and exceptions from the
 * file write itself are not caught.
 */
using System;
using System.IO;

namespace Dalrotia.OE.WinCore.Utility
{
    public class AvSetupLicenseKeyWriter
    {
        public const string DefaultKeyFileName = "hbedv.key";
        private readonly string pathToKeyFile;

        public AvSetupLicenseKeyWriter(string pathToKeyFile)
        {
            this.pathToKeyFile = pathToKeyFile;
        }

        public void CreateLicenseKeyFile(string base64EncodedLicenseKey)
        {
            // Checked before decoding because an empty string decodes to zero bytes and would
            // otherwise produce an empty key file.
            if (string.IsNullOrEmpty(base64EncodedLicenseKey))
            {
                throw new ArgumentException("CreateLicenseKeyFile call failed", "base64EncodedLicenseKey");
            }

            var decodedData = DecodeBase64EncodedString(base64EncodedLicenseKey);

            File.WriteAllBytes(pathToKeyFile, decodedData);
        }

        private byte[] DecodeBase64EncodedString(string base64EncodedData)
        {
            try
            {
                return Convert.FromBase64String(base64EncodedData);
            }
            catch (Exception)
            {
                // The original exception, such as a FormatException for malformed Base64, is
                // dropped, and only the parameter name reaches the caller.
                throw new ArgumentException("DecodeBase64EncodedString call failed", "base64EncodedData");
            }
        }
    }
}
