/*
 * Specializes CcModule for a firewall module file, with the file name defaulting to ccfw.dll, and
 * offers a one-shot static status query.
 */
using Dalrotia.OE.AvConnector.Interface;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
public class FirewallModule : CcModule
{
	public FirewallModule(string productPath, string ccModuleName)
		: base(productPath, ccModuleName)
	{
	}

	public FirewallModule(string productPath)
		: base(productPath, "ccfw.dll")
	{
	}

	/// <summary>
	/// Builds a temporary module under productPath and reads its status. The using block disposes
	/// the module before the value returns, even if GetStatus throws.
	/// </summary>
	public static AvModuleStatus GetStatus(string productPath)
	{
		FirewallModule firewallModule = null;
		AvModuleStatus status;
		using (FirewallModule firewallModule2 = new FirewallModule(productPath))
		{
			firewallModule = firewallModule2;
			status = firewallModule.GetStatus();
			return status;
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (!disposing)
		{
			try
			{
				base.Dispose(false);
				return;
			}
			finally
			{
			}
		}
		try
		{
			base.Dispose(true);
		}
		finally
		{
		}
	}
}
