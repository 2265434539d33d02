// The file search's call into the virtual file system (117), which knows no FilesOrFolders (119 is built on it).
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem
{
    public static class MultiFileSystemSearch
    {
        public static IEnumerable<(IFSItem item, long id)> EnumFileIdsByPattern(this IMultiFileSystem mfs, string folderPattern, string filePattern, bool allWords,
            FilesOrFolders filesOrFolders, bool ignoreCase, bool inOrder, bool wholeWords, bool useSystem, bool useHidden, List<KnownFileTypes> fileTypes, Func<bool> cancelled) =>
            mfs.EnumFileIds(folderPattern, filePattern, allWords, filesOrFolders == FilesOrFolders.Folder, ignoreCase, inOrder, wholeWords, useSystem, useHidden, fileTypes, cancelled);
    }
}
