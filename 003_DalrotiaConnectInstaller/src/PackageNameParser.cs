/*
 * Splits an installer file name into PackageInfo fields using one regex of optional,
 * underscore-separated segments in a fixed order.
 */
using Dalrotia.Connect.Installer.Package;
using System.Text.RegularExpressions;

namespace Dalrotia.Connect.Installer
{
    public static class PackageNameParser
    {
        private enum Tag
        {
            Name,
            Language,
            BundleId,
            TrackingId,
            Token,
            DownloadSource
        }

        /// <summary>
        /// Each segment is matched only after all earlier ones. "connect_de_b1_t2_k3_web.dmg" gives
        /// Language de, BundleId b1, TrackingId t2, Token k3 and DownloadSource web, and ".dmg"
        /// ends the match. Upper-case letters also end it.
        /// </summary>
        private static string PackageFileStructureRegEx =
            $"(?<{Tag.Name}>[a-z]*)(_(?<{Tag.Language}>([a-z]|-)*))?(_(?<{Tag.BundleId}>[a-z|0-9]*))?(_(?<{Tag.TrackingId}>[a-z|0-9]*))?(_(?<{Tag.Token}>[a-z|0-9]*))?(_(?<{Tag.DownloadSource}>[a-z|0-9]*))?";

        public static PackageInfo Parse(string fileName)
        {
            // The match is unanchored, but Name can match empty, so a name starting with an
            // upper-case letter gives an empty match at position 0 and all fields empty.
            var match = Regex.Match(fileName, PackageFileStructureRegEx);

            // An unmatched group's Value is an empty string, so an absent language falls back to
            // en-US; the Name group is not used.
            return new PackageInfo(
                                   match.Groups[Tag.Language.ToString()].Value,
                                   match.Groups[Tag.BundleId.ToString()].Value,
                                   match.Groups[Tag.TrackingId.ToString()].Value,
                                   match.Groups[Tag.Token.ToString()].Value,
                                   match.Groups[Tag.DownloadSource.ToString()].Value
                                  );
        }
    }
}
