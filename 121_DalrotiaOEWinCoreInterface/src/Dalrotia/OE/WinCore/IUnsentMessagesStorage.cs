using System.Collections.Generic;

namespace Dalrotia.OE.WinCore
{
	/// <summary>
	/// Provides methods to store/load/delete unsent messages associated to a userId.
	/// </summary>
	public interface IUnsentMessagesStorage
	{
		/// <summary>
		/// Messages are grouped per user id, so callers must pass the same id to save, read and
		/// delete.
		/// </summary>
		void SaveUnsentMessage(string userId, string unsentMessage);
		List<string> GetUnsentMessages(string userId);
		void DeleteUnsentMessage(string userId, string unsentMessage);
	}
}
