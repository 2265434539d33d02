/*
 * Chooses the WebView2 runtime installer URLs and the expected size from the OS major version and
 * bitness. Older systems get a fixed pair made of a hosted link and an external link. Newer
 * systems get an iterator whose external link depends on SHA-2 availability. In every branch the
 * size follows the same bitness as the URLs.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx( typeof( IWebView2DownloadInfoProvider ) )]
    public class WebView2DownloadInfoProvider : IWebView2DownloadInfoProvider
    {
        private const int X64ExpectedSize = 143396688;
        private const int X86ExpectedSize = 131583312;
        private readonly IEnvironment _environment;
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;

        public WebView2DownloadInfoProvider(
          IEnvironment environment, ISha2AvailabilityProvider sha2AvailabilityProvider )
        {
            this._environment = environment;
            this._sha2AvailabilityProvider = sha2AvailabilityProvider;
        }

        public DownloadInfo GetDownloadInfo( BackendEnvironment environment )
        {
            // A major version below 7, for example 6, returns here before bitness is checked, and
            // the old-OS builder reads bitness itself.
            if( this._environment.OSVersion.Version.Major < 7 )
                return this.CreateDownloadInfoForOldOs( environment );
            if( !this._environment.Is64BitOperatingSystem )
                return new DownloadInfo( this.Createx86Uris( environment ), X86ExpectedSize, null, null, false );
            return new DownloadInfo( this.Createx64Uris( environment ), X64ExpectedSize, null, null, false );
        }

        private DownloadInfo CreateDownloadInfoForOldOs( BackendEnvironment environment )
        {
            bool x64 = this._environment.Is64BitOperatingSystem;
            string str = x64 ? "X64" : "X86";
            int num = x64 ? X64ExpectedSize : X86ExpectedSize;
            // The hosted copy in the old subfolder comes first and an external link second, and
            // neither depends on SHA-2 availability.
            return new DownloadInfo( new Uri[ 2 ]
            {
                new Uri( "https://" + DalrotiaHostedPackageSettings.GetPackageDomain( environment ) + "/download/webView2-installers/old/MicrosoftEdgeWebView2RuntimeInstaller" + str + ".exe" ),
                new Uri( "https://go.microsoft.com/fwlink/?linkid=2124703" )
            }, num, null, null, false );
        }

        /// <summary>
        /// As an iterator, this method calls IsAvailable only when the sequence is enumerated, not
        /// when GetDownloadInfo returns. With SHA-2 it yields the external link and then the hosted
        /// copy, and without it only the hosted copy.
        /// </summary>
        private IEnumerable<Uri> Createx64Uris( BackendEnvironment environment )
        {
            if( this._sha2AvailabilityProvider.IsAvailable() )
                yield return new Uri( "https://go.microsoft.com/fwlink/?linkid=2124701" );
            yield return new Uri( "https://" + DalrotiaHostedPackageSettings.GetPackageDomain( environment ) + "/download/webView2-installers/MicrosoftEdgeWebView2RuntimeInstallerX64.exe" );
        }

        /// <summary>
        /// Same shape as Createx64Uris, with the X86 file name and a different external link.
        /// </summary>
        private IEnumerable<Uri> Createx86Uris( BackendEnvironment environment )
        {
            if( this._sha2AvailabilityProvider.IsAvailable() )
                yield return new Uri( "https://go.microsoft.com/fwlink/?linkid=2099617" );
            yield return new Uri( "https://" + DalrotiaHostedPackageSettings.GetPackageDomain( environment ) + "/download/webView2-installers/MicrosoftEdgeWebView2RuntimeInstallerX86.exe" );
        }
    }
}
