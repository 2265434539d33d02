/*
 * Folder picker contract: a dialog that exposes the chosen folder path, which can be read and set.
 */
using System.Windows;

namespace Dalrotia.GameBooster.UI.Common
{
    public interface IFolderBrowserDialog : IShowDialog
    {
        string SelectedPath { get; set; } 
    }
}
