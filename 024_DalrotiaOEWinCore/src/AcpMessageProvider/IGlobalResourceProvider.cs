using Dalrotia.Acp;

namespace Dalrotia.OE.WinCore.AcpMessageProvider
{
    /// <summary>
    /// Registers resource repositories globally
    /// </summary>
    public interface IGlobalResourceProvider
    {
        /// <summary>
        /// Registers a resource repository at the given location
        /// </summary>
        /// <param name="resourceRepository">The repository</param>
        /// <param name="resourceLocation">The location of the resource</param>
        void RegisterResourceRepository<T>(IResourceRepository<T> resourceRepository, ResourceLocation resourceLocation) where T : class;

        /// <summary>
        /// Registers an asynchronous resource repository at the given location
        /// </summary>
        /// <param name="resourceRepository">The repository</param>
        /// <param name="resourceLocation">The location of the resource</param>
        void RegisterResourceRepository<T>(IResourceRepositoryAsync<T> resourceRepository, ResourceLocation resourceLocation) where T : class;
    }
}
