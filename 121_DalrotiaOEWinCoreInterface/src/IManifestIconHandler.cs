/*
 * Contract that handles a new manifest and raises IconDownloaded with DownloadIconFileArgs.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IManifestIconHandler
    {
        event EventHandler<DownloadIconFileArgs> IconDownloaded;

        void HandleNewManifest();
    }
}
