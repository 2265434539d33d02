/*
 * Wraps one selected path for the list, with its small shell icon, the shared menu commands and
 * texts, and helpers that give its display name and parent folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Localization = Dalrotia.PrivacyPal.UI.Resources.Text.Localization;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class InputItem
    {
        public InputItem(string path, List<ICommand> menuCommands, object texts)
        {
            MenuCommands = menuCommands;
            Path = path;
            Img = ShellIcon2.GetIcon(path, ShellIcon2.IconSize.small);
            Texts = texts;
        }

        public ImageSource Img { get; set; }

        public string Path { get; set; }

        public List<ICommand> MenuCommands { get; set; }

        public object Texts { get; set; }

        public string ItemName
        {
             get
            {
                var name = System.IO.Path.GetFileName(Path);
                // For a path ending in a separator, such as a drive root C:\, GetFileName returns
                // an empty string, so the whole path is shown instead.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Path;
                }
                return name;
            }
        }

        public string Folder
        {
            get
            {
                // GetDirectoryName returns null for a root path such as C:\.
                var f = System.IO.Path.GetDirectoryName(Path);
                return f;
            }
        }
    }
}
