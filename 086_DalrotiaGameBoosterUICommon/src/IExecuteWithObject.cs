/*
 * Contract for running an action that takes one untyped parameter.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public interface IExecuteWithObject
    {
        void ExecuteWithObject(object parameter);
    }
}
