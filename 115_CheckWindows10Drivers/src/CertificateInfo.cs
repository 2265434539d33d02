/*
 * Reads the signature block of a file through the crypt32 interop calls and decodes it as a CMS
 * message. It then reports whether any signer, outer or nested, uses a SHA256 digest.
 * IsFileEVSigned is the only entry point. It calls GetAuthenticodeSignatures, which collects the
 * top-level signers and then asks GetInnerAuthenticodeSignatures for the signers nested one level
 * down in unsigned attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.Pkcs;

namespace CheckWindows10Drivers
{
    class CertificateInfo
    {
        internal static bool IsFileEVSigned(string path)
        {
            //Read the signatures of the file
            var SignerInfos = GetAuthenticodeSignatures(new FileInfo(path));

            //Check to see if any signer uses a SHA256 digest
            foreach (var s in SignerInfos)
            {
                // Upper-casing the friendly name makes the comparison ignore case, so "sha256"
                // also matches; the first match ends the scan.
                if (s.DigestAlgorithm.FriendlyName.ToUpper() == "SHA256")
                    return true;
            }

            // Reached when no signer, nested ones included, used SHA256; an empty signer list also
            // ends up here.
            return false;
        }

        private static List<SignerInfo> GetAuthenticodeSignatures(FileInfo file)
        {
            int dwEncoding = 0,
                dwContentType = 0,
                dwFormatType = 0;
            IntPtr hStore = IntPtr.Zero,
                   hMsg = IntPtr.Zero,
                   pvContext = IntPtr.Zero;

            // Opens the file and returns a message handle in hMsg; the encoding, content type,
            // format and store outputs are received but not read afterwards.
            var retValue = NativeMethods.CryptQueryObject(NativeMethods.CERT_QUERY_OBJECT_FILE,
                file.FullName,
                1024,
                2,
                0,
                ref dwEncoding,
                ref dwContentType,
                ref dwFormatType,
                ref hStore,
                ref hMsg,
                ref pvContext);
            if (!retValue)
            {
                // A file that is missing or has no readable signature throws here, so the caller
                // gets an exception rather than false.
                throw new Exception("Unable to read the signature from the file: " + file.FullName);
            }

            //Get the size of the data
            int dwSignedDataSize = 0;
            // First call of a two-step read: with a null buffer it only fills dwSignedDataSize,
            // and the second call copies that many bytes into the array.
            NativeMethods.CryptMsgGetParam(hMsg, 29, 0, null, ref dwSignedDataSize);

            //Get the actual data
            byte[] signedData = new byte[dwSignedDataSize];
            NativeMethods.CryptMsgGetParam(hMsg, 29, 0, signedData, ref dwSignedDataSize);

            //Decode the data
            var file_signedCms = new SignedCms();
            file_signedCms.Decode(signedData);
            // Top-level signers come first and nested ones are appended after them, so the list
            // holds outer signers, then inner ones.
            var fileSignerInfos = file_signedCms.SignerInfos.Cast<SignerInfo>().ToList();

            //Get nested signer infos
            fileSignerInfos.AddRange(GetInnerAuthenticodeSignatures(fileSignerInfos));

            return fileSignerInfos;
        }

        /// <summary>
        /// Searches one level deep only; signers found inside an inner message are not searched
        /// again.
        /// </summary>
        private static List<SignerInfo> GetInnerAuthenticodeSignatures(List<SignerInfo> outerCertificates)
        {
            var innerCertificates = new List<SignerInfo>();
            foreach (var signerInfo in outerCertificates)
            {
                foreach (var attr in signerInfo.UnsignedAttributes)
                {
                    try
                    {
                        var innerSignedCms = new SignedCms();
                        // Treats the first value of every unsigned attribute as a possible CMS
                        // message; an attribute whose first value fails to decode, or that has no
                        // values, is skipped by the empty catch.
                        innerSignedCms.Decode(attr.Values[0].RawData);
                        innerCertificates.AddRange(innerSignedCms.SignerInfos.Cast<SignerInfo>());
                    }
                    catch
                    {
                    }

                }
            }

            return innerCertificates;
        }
    }
}
