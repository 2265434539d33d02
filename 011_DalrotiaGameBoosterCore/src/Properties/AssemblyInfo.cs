// Program.IsSingleInstance names its mutex after this assembly's GuidAttribute.
using System.Runtime.InteropServices;

[assembly: Guid("5d0c3f7a-91b2-4e68-a3c1-7f2e9b04d6a1")]
