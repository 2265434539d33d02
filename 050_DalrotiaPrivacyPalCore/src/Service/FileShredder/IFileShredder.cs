/*
 * Declares a file shredder that shreds a list of paths with a chosen method, with SSD trim and
 * shred options and a flag for hidden system files. Progress arrives through events: OnStart with
 * the total of file sizes, OnProgress per file with pass count and remaining data, OnDeleted or
 * OnFailed with a reason for each path, and OnFinished with the paths left over.
 */
using System.Collections.Generic;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    public delegate void DeletionMethodPassFunc(byte[] buffer, object passVal);

    public delegate void FileShredderFileFailedHandler(string path, DeletionErrors reason);

    public delegate void FileShredderFileProgressHandler(string fileName, long fileSize, int passes, long remainingData);

    public delegate void FileShredderFileSuccessHandler(string path);

    public delegate void FileShredderFinishedHandler(List<string> remainingPaths);

    public delegate void FileShredderStartHandler(long totalFileSizes);

    public interface IFileShredder
    {
        bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem);

        void Cancel();

        bool IsBusy();

        event FileShredderStartHandler OnStart;

        event FileShredderFileProgressHandler OnProgress;

        event FileShredderFileSuccessHandler OnDeleted;

        event FileShredderFileFailedHandler OnFailed;

        event FileShredderFinishedHandler OnFinished;
    }
}
