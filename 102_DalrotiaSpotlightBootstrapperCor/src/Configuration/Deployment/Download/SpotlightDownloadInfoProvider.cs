/*
 * Builds the DownloadInfo for the setup executable. The base class's SHA-2 flag chooses the file
 * name, and DalrotiaHostedPackageSettings supplies the host from the environment and the download
 * source.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx( typeof( ISpotlightDownloadInfoProvider ) )]
    public class SpotlightDownloadInfoProvider : BaseDownloadInfoProvider, ISpotlightDownloadInfoProvider
    {
        public SpotlightDownloadInfoProvider( ISha2AvailabilityProvider sha2AvailabilityProvider )
          : base( sha2AvailabilityProvider )
        {
        }

        /// <summary>
        /// An empty source yields no alternative file name and is also the source passed to the
        /// domain lookup.
        /// </summary>
        public override DownloadInfo GetDownloadInfo( BackendEnvironment environment ) =>
            GetDownloadInfo( environment, string.Empty );

        public DownloadInfo GetDownloadInfo(
          BackendEnvironment environment, string downloadSource )
        {
            // Without SHA-2 support, the versioned file name is fetched in place of the plain one.
            string fileName = base.IsSha2Available ? "dalrotia_spotlight_setup.exe" : "dalrotia_spotlight_setup_1.1.83.5.exe";
            // The expected size 7164744 is the same for both file names. A non-empty source such
            // as "abc" yields "dalrotia_spotlight_setup_abc.exe"; an empty source yields null.
            return new DownloadInfo( new Uri( "https://" + DalrotiaHostedPackageSettings.GetPackageDomain( environment, downloadSource ) + "/download/spotlight-windows/" + fileName ), 7164744L, downloadSource == string.Empty ? null : "dalrotia_spotlight_setup_" + downloadSource + ".exe", null, false );
        }
    }
}
