/*
 * Code-behind for the release exception dialog. The setter of the injected container resolves
 * ReleaseExceptionViewModel as the DataContext, and the constructor chooses where the window
 * opens.
 */
using System.Windows;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    /// <summary>
    /// Interaction logic for ReleaseExceptionWindow.xaml
    /// </summary>
    public partial class ReleaseExceptionWindow : Window
    {
        [Microsoft.Practices.Unity.DependencyAttribute]
        public IUnityContainer Container
        {
            set
            {
                DataContext = value.Resolve<ReleaseExceptionViewModel>();
            }
        }

        public ReleaseExceptionWindow()
        {
            this.InitializeComponent();
            // Any placement failure is swallowed so the dialog still opens.
            try
            {
                //center the screen over MainWindow
                if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.Visibility == Visibility.Visible)
                {
                    // The main window becomes owner only while it is visible, because WPF rejects
                    // an owner that has not been shown; otherwise the dialog centers on screen
                    // with its own taskbar entry.
                    Owner = Application.Current.MainWindow;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    ShowInTaskbar = true;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
