/*
 * Contract exposing an AllowClose flag and a Close method.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels
{
    public interface IApplicationCloseAware
    {
        bool AllowClose { get; }
        void Close();
    }
}
