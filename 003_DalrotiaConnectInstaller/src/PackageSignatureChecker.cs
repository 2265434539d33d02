/*
 * Decides whether a package file is signed by the expected developer by running pkgutil and
 * parsing its text output. The status line, the name of certificate 1 and that certificate's
 * fingerprint are pulled out with regular expressions into SignatureInfo. The result keeps the raw
 * output in ErrorDetails whatever the outcome; IsValid is set only when every check passes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrotia.Connect.Installer
{
    public class CertificateInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Fingerprint hex digits with all spaces and newlines removed, e.g. "AB CD EF" becomes
        /// "ABCDEF".
        /// </summary>
        public string Hash { get; set; }
    }

    public class SignatureInfo
    {
        public string Status { get; set; }
        public CertificateInfo Certificate { get; set; }
    }

    public class PackageSignatureCheckResult
    {
        public bool IsValid { get; set; }
        public SignatureInfo SignatureInfo { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Holds pkgutil's full output once the tool has run, or the exception message when it
        /// could not be started.
        /// </summary>
        public string ErrorDetails { get; set; }
    }

    /// <summary>
    /// Checks a .pkg with "pkgutil --check-signature": valid only when pkgutil accepts the signature
    /// and the signing (first) certificate is a Developer ID Installer certificate of Dalrotia.
    /// </summary>
    public class PackageSignatureChecker : IPackageSignatureChecker
    {
        public PackageSignatureCheckResult IsDalrotiaSignedPackage(string file)
        {
            string output;
            int exitCode;
            try
            {
                var process = Process.Start(new ProcessStartInfo("pkgutil", $"--check-signature \"{file}\"")
                    { UseShellExecute = false, RedirectStandardOutput = true });
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // pkgutil could not be started: IsValid stays false and SignatureInfo stays null.
                return new PackageSignatureCheckResult { ErrorMessage = "Signature check failed", ErrorDetails = e.Message };
            }

            // A missing "Status:" line gives an empty status, which the later check treats as
            // unsigned.
            var status = Regex.Match(output, @"Status:\s*(.+)").Groups[1].Value.Trim();
            // Name is the rest of the first line starting with "1."; Hash is the run of upper-case
            // hex pairs after the first "Fingerprint:" following that line (Singleline lets the
            // search cross lines, and the lazy match stops at the first fingerprint).
            var certificate = new CertificateInfo
            {
                Name = Regex.Match(output, @"^\s*1\.\s*(.+)$", RegexOptions.Multiline).Groups[1].Value.Trim(),
                Hash = Regex.Match(output, @"^\s*1\..*?Fingerprint:\s*((?:[0-9A-F]{2}\s+)+)", RegexOptions.Multiline | RegexOptions.Singleline)
                    .Groups[1].Value.Replace(" ", string.Empty).Replace("\n", string.Empty)
            };
            var result = new PackageSignatureCheckResult { SignatureInfo = new SignatureInfo { Status = status, Certificate = certificate }, ErrorDetails = output };

            // Order matters: a non-zero exit or a status not starting with lower-case "signed" is
            // reported as unsigned before the certificate name is looked at, and the name prefix
            // check is case-sensitive.
            if (exitCode != 0 || !status.StartsWith("signed", StringComparison.Ordinal))
                result.ErrorMessage = "Package is not signed";
            else if (!certificate.Name.StartsWith("Developer ID Installer: Dalrotia", StringComparison.Ordinal))
                result.ErrorMessage = "Package is signed by another developer";
            else
                result.IsValid = true;
            return result;
        }
    }
}
