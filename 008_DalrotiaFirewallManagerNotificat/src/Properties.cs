[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.Misc.Tests")]
