// The exception service and dialog that 130's Module registers (declared nowhere in GameBooster), as the
// sibling products hold them: each exception is logged and reported (the host's IExceptionReportService); unless
// silent, the dialog shows it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    public interface IExceptionService
    {
        void HandleException(System.Exception exception, bool silent = false);
    }

    /// <summary>
    /// Logs every exception, files a report when the container can resolve a report service, and
    /// then, unless silent, shows the message in a modal window. A step whose service is not
    /// registered is skipped rather than failing.
    /// </summary>
    public class ExceptionService : IExceptionService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void HandleException(System.Exception exception, bool silent = false)
        {
            // The log line carries only the type name and message; the full text with stack trace
            // goes only to the report.
            Log.Error(LogModule.GUI, exception.GetType().Name + ": " + exception.Message);
            if (Container.IsRegistered<IExceptionReportService>())
                Container.Resolve<IExceptionReportService>().NewReport(exception.GetType().FullName, exception.ToString());
            // Checking the window's registration lets a host without that window get logging and
            // reporting alone.
            if (silent || !Container.IsRegistered<ReleaseExceptionWindow>())
                return;
            var viewModel = Container.Resolve<ReleaseExceptionViewModel>();
            viewModel.Message = exception.Message;
            var window = Container.Resolve<ReleaseExceptionWindow>();
            // The data context is set before ShowDialog so the Message binding has its source on
            // first render; ShowDialog blocks the caller until the window closes.
            window.DataContext = viewModel;
            window.ShowDialog();
        }
    }

    public class ReleaseExceptionViewModel : ViewModel
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; Update("Message"); }
        }
    }

    public class ReleaseExceptionWindow : Window
    {
        public ReleaseExceptionWindow()
        {
            Width = 420;
            // Width stays fixed while height grows to fit the wrapped message.
            SizeToContent = SizeToContent.Height;
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) };
            text.SetBinding(TextBlock.TextProperty, new Binding("Message"));
            // IsDefault lets Enter press OK.
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(12) };
            ok.Click += (sender, args) => Close();
            Content = new StackPanel { Children = { text, ok } };
        }
    }
}
