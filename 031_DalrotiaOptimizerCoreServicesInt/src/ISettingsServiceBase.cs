/*
 * Reads, writes and resets settings under a selectable root hive. It raises ValueChanged with the
 * same argument type that SetValue takes.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface ISettingsServiceBase
	{
		SettingsServiceRoot Root { get; set; }

		DefaultResponse SetValue(SettingsSetArgs args);

		SettingsGetResponse GetValue(SettingsGetArgs args);

		DefaultResponse ResetValues();

		event SettingsValueChangedEventHandler ValueChanged;
	}
}
