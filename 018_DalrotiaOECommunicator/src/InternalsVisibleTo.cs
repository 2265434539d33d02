// The OE tests reach the token stores Authenticator keeps internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.OE.Tests")]
