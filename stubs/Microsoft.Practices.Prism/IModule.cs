// Replacement for the Prism 4 library (Microsoft.Practices.Prism): the module contract.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module: registers its types when initialized.</summary>
    public interface IModule
    {
        void Initialize();
    }
}
