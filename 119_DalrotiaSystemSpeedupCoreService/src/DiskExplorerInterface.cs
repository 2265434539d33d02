/*
 * Responses about one DiskExplorerFolder. One gives its path, display name and icon bytes; the
 * other gives its size as a long. Both name the folder they describe.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class DiskExplorerFolderInfoResponse : DefaultResponse
    {
        public string Path { get; set; }
        public byte[] Icon { get; set; }
        public string DisplayName { get; set; }
        public DiskExplorerFolder Folder { get; set; }
    }

    [System.Serializable]
    public class DiskExplorerFolderSizeResponse : DefaultResponse
    {
        public long Size { get; set; }
        public DiskExplorerFolder Folder { get; set; }
    }
}
