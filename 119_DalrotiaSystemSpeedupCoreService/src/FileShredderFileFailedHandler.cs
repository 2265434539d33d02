/*
 * Callback signature reporting one path the shredder failed on, with its DeletionErrors reason.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void FileShredderFileFailedHandler(string path, DeletionErrors reason);
}
