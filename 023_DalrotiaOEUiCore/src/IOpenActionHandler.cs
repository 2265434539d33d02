/*
 * Handles a single open action described by its OpenActionData value.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.UiCore
{
	public interface IOpenActionHandler
	{
        void Handle(OpenActionData openActionData);
	}
}
