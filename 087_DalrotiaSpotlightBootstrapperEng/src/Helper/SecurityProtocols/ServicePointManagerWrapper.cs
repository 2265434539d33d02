/*
 * Puts the static, process-wide ServicePointManager.SecurityProtocol behind the
 * IServicePointManager interface. Reads and writes go straight to the static setting.
 */
using System.Net;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols
{
	/// <summary>
	/// Wrapper for ServicePointManager class
	/// </summary>
	[ExportEx(typeof(IServicePointManager), IfAlreadyExported.AppendNotKeyed)]
	public sealed class ServicePointManagerWrapper : IServicePointManager
	{
		public SecurityProtocolType SecurityProtocol
		{
			get => ServicePointManager.SecurityProtocol;
			set => ServicePointManager.SecurityProtocol = value;
		}
	}
}
