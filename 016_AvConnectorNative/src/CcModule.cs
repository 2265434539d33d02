/*
 * Wraps a CcPlugin for one module file and turns its string command replies into integers and
 * status values. The constructor joins the folder and module name, keeps that path for GetPath and
 * passes it to CcPlugin, and disposing in either mode disposes the plugin.
 */
using Dalrotia.OE.AvConnector.Interface;
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
public partial class CcModule : IDisposable
{
	protected CcPlugin ccPlugin;

	protected string ccPath;

	public CcModule(string productPath, string ccModuleName)
	{
		string text = Path.Combine(productPath, ccModuleName);
		ccPath = text;
		ccPlugin = new CcPlugin(text);
	}

	/// <summary>
	/// Codes 1 to 4 map to NotInstalled, Enabled, Disabled and Error. A code of 0, or any other
	/// value such as 9, gives Unknown.
	/// </summary>
	protected AvModuleStatus GetStatus(int ccStatus)
	{
		AvModuleStatus avModuleStatus = default(AvModuleStatus);
		switch (ccStatus)
		{
		default:
			avModuleStatus = AvModuleStatus.Unknown;
			break;
		case 0:
			avModuleStatus = AvModuleStatus.Unknown;
			break;
		case 1:
			avModuleStatus = AvModuleStatus.NotInstalled;
			break;
		case 2:
			avModuleStatus = AvModuleStatus.Enabled;
			break;
		case 3:
			avModuleStatus = AvModuleStatus.Disabled;
			break;
		case 4:
			avModuleStatus = AvModuleStatus.Error;
			break;
		}
		return avModuleStatus;
	}

	public string GetPath()
	{
		return ccPath;
	}

	private void ReleasePlugin()
	{
		ccPlugin.Dispose();
	}

	/// <summary>
	/// Returns defaultValue when no library handle is held, when the command fails, or when the
	/// reply is null or empty. A reply of "12" gives 12, while non-numeric text makes int.Parse
	/// throw.
	/// </summary>
	protected int GetCcPluginIntValue(int command, int defaultValue)
	{
		string result = null;
		if (!ccPlugin.IsAvailable())
		{
			return defaultValue;
		}
		result = string.Empty;
		if (!ccPlugin.ExecuteCommand((uint)command, null, ref result))
		{
			return defaultValue;
		}
		if (string.IsNullOrEmpty(result))
		{
			return defaultValue;
		}
		return int.Parse(result);
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			ccPlugin.Dispose();
			return;
		}
		ReleasePlugin();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
