/*
 * Internal update contract: download from a Uri, upgrade version and language, resolve a local
 * path, and announce product changes by event.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    interface IUpdateManager
    {
        event EventHandler<ProductUpdateArguments> ProductChanged;

        void UpgradeVersionAndLanguage();

        void StartDownload(Uri downloadUri);

        void GetLocalDownloadFullPath(string localPathFromUri);

        void Dispose();
    }
}
