// The condition interface of the ACP substitutes (first commit lacks it). The attribute here
// implements it and the service host (061, which references this assembly) reads it.
namespace Dalrotia.OE.WinCore.AcpSubstitute
{
    /// <summary>A condition under which a substitute repository is registered.</summary>
    public interface IRegistrationCondition
    {
    }
}
