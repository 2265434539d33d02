// Namespaces the views import; their types were never part of the first commit.
namespace Dalrotia.SystemSpeedup.Infrastructure.Common.Logger { }
namespace Dalrotia.SystemSpeedup.UI.Common.Helpers { }
namespace Dalrotia.SystemSpeedup.UI.Common.ViewModels { }
namespace Dalrotia.SystemSpeedup.UI.Views.Converters { }
namespace Dalrotia.SystemSpeedup.UI.Views.User_Controls { }
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Popup { }
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Popup.BootTime { }
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Popup.LicenseExpired { }
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Popup.RestartCounter { }
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Popup.StartupGuard { }
namespace Dalrotia.Speedup.UI.ViewModels.Popup.Issues { }
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Behavior { }
