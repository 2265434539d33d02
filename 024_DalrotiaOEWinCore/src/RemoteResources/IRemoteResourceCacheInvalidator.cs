namespace Dalrotia.OE.WinCore.RemoteResources
{
    /// <summary>
    /// Is used to invalidate the cache of a remote resource
    /// </summary>
    public interface IRemoteResourceCacheInvalidator
    {
        /// <summary>
        /// Invalidates the cache of all remote resources using this one
        /// </summary>
        void Invalidate();
    }
}
