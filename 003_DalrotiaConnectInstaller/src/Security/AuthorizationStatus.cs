namespace Dalrotia.Connect.Installer.Security {
	/// <summary>
	/// These are the macOS Security framework authorization result codes, so a native result casts
	/// directly. The numbering jumps from -60011 to -60031, so keep every value as written.
	/// </summary>
	public enum AuthorizationStatus {
		Success = 0,
		//
		//   Summary:
		//     Invalid set
		InvalidSet = -60001,
		//
		//   Summary:
		//     Invalid reference
		InvalidRef = -60002,
		//
		//   Summary:
		//     Invalid tag
		InvalidTag = -60003,
		//
		//   Summary:
		//     Invalid pointer
		InvalidPointer = -60004,
		//
		//   Summary:
		//     Authorization denied
		Denied = -60005,
		//
		//   Summary:
		//     Authorization canceled
		Canceled = -60006,
		//
		//   Summary:
		//     Interaction not allowed
		InteractionNotAllowed = -60007,
		//
		//   Summary:
		//     Internal error
		Internal = -60008,
		//
		//   Summary:
		//     Externalize not allowed
		ExternalizeNotAllowed = -60009,
		//
		//   Summary:
		//     Internalize not allowed
		InternalizeNotAllowed = -60010,
		//
		//   Summary:
		//     Invalid flags
		InvalidFlags = -60011,
		//
		//   Summary:
		//     Tool execute failure;
		ToolExecuteFailure = -60031,
		//
		//   Summary:
		//     Tool environment error
		ToolEnvironmentError = -60032,
		//
		//   Summary:
		//     BadAddress
		BadAddress = -60033,
	}
}
