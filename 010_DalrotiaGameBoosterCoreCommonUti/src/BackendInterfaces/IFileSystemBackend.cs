// The file access the game services go through (Core.Service.Interface is missing from the first commit).
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.GameBooster.Core.Service.Interface
{
    public interface IFileSystemBackend
    {
        bool FileExists(string path);
        bool DirectoryExists(string directoryName);
        string ReadAllText(string path);
        StreamReader GenerateStreamReader(string path);
        List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt);
        List<DirectoryInfo> GetDirectories(string directoryName);
        long GetDirectorySize(string directoryName);
    }
}
