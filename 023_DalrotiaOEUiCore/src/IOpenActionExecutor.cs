/*
 * Carries out a single open action described by its OpenActionData.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.UiCore
{
	public interface IOpenActionExecutor
	{
        void Execute(OpenActionData openActionData);
	}
}
