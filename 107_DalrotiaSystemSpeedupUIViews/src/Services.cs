// The dialog services the view models take by [Dependency] and nothing in SystemSpeedup implements:
// IDialogService (132), ISaveFileDialog (the file search's export), IOpenFileDialog and IFolderBrowserDialog (the
// exclusions page, the file tools' folder selection and the file shredder add files and folders) and IInputBoxDialog (the settings pages' prompt for a
// file type or path, shown in the first commit's InputBoxDialog window). DialogService is the same plain service as
// the Optimizer's 045 one, SaveFileDialogService as PrivacyPal's 060 one; each product's views hold their own (as
// with MessageBoxService): theirs implement their products' interfaces, and their assemblies bring the Optimizer's
// copy of Optimizer.Common.Tools (Log), which clashes with 117's.
using System.Windows;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>Shows the window registered under popupKey with the view model as its data context, modally.</summary>
    public class DialogService : IDialogService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey)
        {
            var window = (Window)Container.Resolve<object>(popupKey);
            window.DataContext = viewModel;
            return window.ShowDialog();
        }
    }

    /// <summary>The system's save-file dialog; true when a file was chosen.</summary>
    public class SaveFileDialogService : ISaveFileDialog
    {
        private readonly Microsoft.Win32.SaveFileDialog _dialog = new Microsoft.Win32.SaveFileDialog();

        public string FileName { get => _dialog.FileName; set => _dialog.FileName = value; }
        public string Filter { get => _dialog.Filter; set => _dialog.Filter = value; }
        public string InitialDir { get => _dialog.InitialDirectory; set => _dialog.InitialDirectory = value; }

        public bool? ShowDialog() => _dialog.ShowDialog();
    }

    /// <summary>The system's open-file dialog (as 130's); FileNames holds the files chosen, none when cancelled.</summary>
    public class OpenFileDialogService : IOpenFileDialog
    {
        public bool Multiselect { get; set; }
        public string[] FileNames { get; private set; } = new string[0];

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.OpenFileDialog { Multiselect = Multiselect })
            {
                var result = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                FileNames = result ? dialog.FileNames : new string[0];
                return result;
            }
        }
    }

    /// <summary>The system's folder browser (as 130's); SelectedPath changes only when a folder was chosen.</summary>
    public class FolderBrowserDialogService : IFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SelectedPath ?? string.Empty })
            {
                var result = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                if (result)
                    SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }

    /// <summary>Asks for one line of text in a new InputBoxDialog each time; Input holds what was typed.</summary>
    public class InputBoxDialogService : Dalrotia.SystemSpeedup.UI.Common.IInputBoxDialog
    {
        public string Input { get; set; }

        public bool? ShowDialog() => ShowDialog(null, null);

        public bool? ShowDialog(string title, string text)
        {
            var dialog = new InputBoxDialog { Title = title ?? string.Empty };
            dialog.Prompt.Text = text;
            dialog.InputBox.Text = Input ?? string.Empty;
            var result = dialog.ShowDialog();
            Input = dialog.InputBox.Text;
            return result;
        }
    }

    public partial class InputBoxDialog
    {
        private void OnOk(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
