// Replacement for the SharpShell library: a plain stand-in for the Explorer shell-extension host.
// Explorer hands a menu its folder and selection (IShellExtInit) and asks for its items (IContextMenu);
// here Initialize and QueryContextMenu do those two steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType { None, ClassOfExtension, Class, AllFiles, Directory, DirectoryBackground, Drive, UnknownFiles }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; }
        public IEnumerable<string> Associations { get; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        public string FolderPath { get; private set; }
        public IEnumerable<string> SelectedItemPaths { get; private set; } = Enumerable.Empty<string>();

        protected abstract bool CanShowMenu();
        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>What Explorer passes on a right click: the folder (background clicks) and the selected items.</summary>
        public void Initialize(string folderPath, IEnumerable<string> selectedItemPaths)
        {
            FolderPath = folderPath;
            SelectedItemPaths = selectedItemPaths?.ToList() ?? new List<string>();
        }

        /// <summary>The menu Explorer would show, or null when the extension declines.</summary>
        public ContextMenuStrip QueryContextMenu() => CanShowMenu() ? CreateMenu() : null;
    }
}
