/*
 * Declares a single parameterless RegisterSubstitutes operation that returns nothing.
 */
namespace Dalrotia.OE.ServiceHost.AcpSubstitute
{
    public interface ISubstituteRegistrator
    {
        void RegisterSubstitutes();
    }
}
