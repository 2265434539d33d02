using System.Reflection;
using System.Runtime.InteropServices;

[assembly: ComVisible(false)]

[assembly: AssemblyVersion("1.0.0.0")]

[assembly: AssemblyFileVersion("10.10.16.2308")]

[assembly: AssemblyCopyright("Copyright © 2014 Dalrotia")]
[assembly: AssemblyDescription("Dalrotia Optimizer")]
[assembly: AssemblyCompany("Dalrotia")]
[assembly: AssemblyProduct("Dalrotia Optimizer 10")]
[assembly: AssemblyTrademark("Dalrotia Optimizer 10")]
