using System;
using ServiceStack.Text;
using QuickAction = Dalrotia.Acp.Resources.QuickAction;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	/// <summary>
	/// A special quick action that maps to <see cref="QuickAction"/>. All data of this quick action
	/// is exposed as a ACP quick action update using the /quickactions resource.
	/// </summary>
	public class SpeedupQuickAction
	{
		/// <summary>
		/// A delegate to invoke when the quick action is being clicked
		/// </summary>
		public Action<string> Action;

		/// <summary>
		/// The id of this quick action
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// The text displayed on the quick action button
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Indicates whether the feature is enabled or not
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// The command issued to the speedup service when clicked
		/// </summary>
		public string Command { get; set; }

		/// <summary>
		/// The display order of this quick action
		/// </summary>
		public int Order { get; set; }

		/// <summary>
		/// The HTTP verb used by the action
		/// </summary>
		public string ActionVerb  { get; set; }

		/// <summary>
		/// The payload of the actions
		/// </summary>
		public JsonObject ActionPayload { get; set; }

		/// <summary>
		/// The resource URI this action points to
		/// </summary>
		public string ActionUri { get; set; }

		/// <summary>
		/// The tag which is used to distinguish between the actions when packaging the new ui
		/// </summary>
		public string Tag { get; set; }
	}
}
