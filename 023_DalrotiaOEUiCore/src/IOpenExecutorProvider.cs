/*
 * Returns the IOpenActionExecutor that matches a given OpenActionType value.
 */
namespace Dalrotia.OE.UiCore
{
	public interface IOpenExecutorProvider
	{
		IOpenActionExecutor Get(Dalrotia.OE.WinCore.Interface.OpenActionType type);
	}
}
