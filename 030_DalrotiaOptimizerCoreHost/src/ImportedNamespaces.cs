// Namespaces the host files import whose types were never part of the first commit (their types live elsewhere).
namespace Dalrotia.Optimizer.Common.Native.Structs { }
namespace Dalrotia.Optimizer.Common.Native.Win32 { }
namespace Dalrotia.Optimizer.Core.Common.Native { }
namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes.ESC { }
namespace Dalrotia.Optimizer.Core.Host.Services.Cleaners.Common { }
namespace Dalrotia.Optimizer.Core.Host.Database.Interface { }
namespace Dalrotia.Optimizer.Core.Database { }
namespace Dalrotia.Optimizer.Core.Host.Database.Scan.MetaData { }
namespace Dalrotia.Optimizer.Core.Services.Library { }
namespace Dalrotia.Optimizer.Core.Services.Utility { }
namespace Dalrotia.Optimizer.Core.Services.Interface.Container { }
namespace Dalrotia.Optimizer.Core.Common.Library.NamedPipe { }
namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem { }
