// The OE tests reach the internal tracker members (token, HTTP client) that the code keeps internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.OE.Tests")]
