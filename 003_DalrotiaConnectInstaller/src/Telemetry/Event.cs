/*
 * Holds the telemetry vocabulary as const strings: Names are the event names, and Properties holds
 * the property keys attached to them, with nested classes grouping keys or values that belong to
 * one event or property. The strings are human-readable, space-separated phrases, so renaming one
 * changes what is recorded.
 */
using System;
using Dalrotia.Connect.Installer.Telemetry;

namespace Dalrotia.Connect.Installer.Telemetry {
	public static class Event {

		/// <summary>
		/// Every event name here starts with Connect except AppSignatureError.
		/// </summary>
		public static class Names {
			public const string ConnectInstallerStart = "Connect Installer Start";
			public const string ConnectInstallerEnd = "Connect Installer End";
			public const string ConnectInstallerError = "Connect Installer Error";
			public const string AppDeployStart = "Connect App Deploy Start";
			public const string AppDeployEnd = "Connect App Deploy End";
			public const string AppClick = "Connect App Click";
			public const string AppSignatureError = "App Signature Error";
			public const string BundleResolve = "Connect Installer Bundle Resolve";
		}

		public static class Properties {
			public const string App = "App";
			public const string Type = "Type";
			public const string LastState = "Last State";
			public const string ErrorCode = "Error Code";
			public const string ErrorReason = "Error Reason";
			public const string Progress = "Progress";
			public const string Command = "Command";
			public const string State = "State";
			public const string View = "View";

            /// <summary>
            /// Keys for the bundle-resolve event; ExceptionMessage and InnerExceptionMessage use
            /// the same strings as their ConnectInstallerError counterparts.
            /// </summary>
            public static class BundleResolveTime
            {
                public const string Duration = "Duration";
                public const string ExceptionMessage = "Exception Message";
                public const string InnerExceptionMessage = "Inner Exception Message";
            }

			public static class ConnectInstallerError {
				public const string ErrorMessage = "Error Message";
				public const string ExceptionMessage = "Exception Message";
				public const string ExceptionStackTrace = "Exception Stack Trace";
				public const string InnerExceptionMessage = "Inner Exception Message";
			}

			public static class ConnectInstallerStart {
				public const string CustomToken = "Custom Token";
			}

			public static class InstallEndType {
				public const string Success = "Success";
				public const string Cancel = "Cancel";
			}

            /// <summary>
            /// Keys for signature-verification failures, describing the checked file and its
            /// certificate.
            /// </summary>
            public static class SignatureVerificationError {
                public const string Status = "Status";
                public const string CerificateName = "Cerificate Name";
                public const string CertificateHash = "Cerificate Hash";
                public const string ErrorType = "Error Type";
                public const string ErrorDetails = "Error Details";
                public const string FileName = "File Name";
                public const string FilePath = "File Path";
                public const string FileSize = "File Size";
                public const string MD5 = "MD5";
            }

			/// <summary>
			/// View names used by ViewId's configuration; Complete is shared by both the
			/// finish-success and the finish-error screens.
			/// </summary>
			public static class ViewType {
				public const string Welcome = "Welcome";
				public const string Progress = "Progress";
				public const string Complete = "Complete";
				public const string Skipped = "Skipped";
			}
		}
	}
}
