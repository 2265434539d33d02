/*
 * Response adding an unsigned count of changed items; Response starts as Ok.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootProtectResponse : DefaultResponse
    {
        public uint ChangedItemsCount { get; set; }
    }
}
