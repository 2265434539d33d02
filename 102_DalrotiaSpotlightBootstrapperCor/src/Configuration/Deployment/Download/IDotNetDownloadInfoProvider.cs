/*
 * Extends the environment-keyed download lookup with a separate URI for manual download.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    public interface IDotNetDownloadInfoProvider : IDownloadInfoProvider
    {
        Uri GetManualDownloadUri();
    }
}
