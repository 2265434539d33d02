// Replacement for the Prism 4 library (Microsoft.Practices.Prism): the namespaces the suite imports
// but whose types it does not call; each holds the library's smallest type of that namespace.
namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }
}

namespace Microsoft.Practices.Prism.PubSubEvents
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }
}

namespace Microsoft.Practices.Prism.Mvvm
{
    public interface IView
    {
        object DataContext { get; set; }
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }
}

namespace Microsoft.Practices.Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    public class Notification
    {
        public string Title { get; set; }
        public object Content { get; set; }
    }
}
