namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Holds one SessionInfo, which can be read, created when absent, or cleared.
    /// </summary>
    public interface ISessionInfoStorage
    {
        bool TryGet(out SessionInfo storedValue);

        SessionInfo GetOrAdd();

        void Clear();
    }
}
