/*
 * Declares a messenger that executes a string request and returns a string.
 */
using System.ServiceModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
	public interface IAdminMessenger
	{
		string ExecuteRequest(string message);
	}
}
