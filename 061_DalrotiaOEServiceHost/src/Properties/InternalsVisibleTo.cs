// Lets the service host tests reach the internal constructors the first commit gives for that.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.OE.ServiceHost.Tests")]
