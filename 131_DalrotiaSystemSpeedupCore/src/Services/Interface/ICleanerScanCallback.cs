namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    // onwer MUST implement OnNewItem and OnProgress
    public interface ICleanerScanCallback
    {
        /// <summary>
        /// OnNewItem receives each item as it is found; OnProgress receives the location being
        /// scanned.
        /// </summary>
        void OnNewItem(ICleanerItem item);
        void OnProgress(string location);
    }
}
