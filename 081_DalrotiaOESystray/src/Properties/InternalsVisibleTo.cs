// The tray tests create the internal repository the tray's start creates.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.OE.Tray.Tests")]
