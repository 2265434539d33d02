/*
 * Specializes CcModule for a mail guard module file, with the file name defaulting to
 * ccmguard.dll, and adds a static helper that queries status once.
 */
using Dalrotia.OE.AvConnector.Interface;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
public class MailGuardModule : CcModule
{
	public MailGuardModule(string productPath, string ccModuleName)
		: base(productPath, ccModuleName)
	{
	}

	public MailGuardModule(string productPath)
		: base(productPath, "ccmguard.dll")
	{
	}

	/// <summary>
	/// Creates a short-lived module under productPath and asks for its status. The using block
	/// disposes the module on return, and also if GetStatus throws.
	/// </summary>
	public static AvModuleStatus GetStatus(string productPath)
	{
		MailGuardModule mailGuardModule = null;
		AvModuleStatus status;
		using (MailGuardModule mailGuardModule2 = new MailGuardModule(productPath))
		{
			mailGuardModule = mailGuardModule2;
			status = mailGuardModule.GetStatus();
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
