using System.IO;
using System.Windows;
using System.Windows.Interop;
using EmbeddedUI.Extensions;
using WinForms = System.Windows.Forms;

namespace EmbeddedUI
{
    /// <summary>
    /// Folder picker for the install folder. WPF has none, so Windows Forms' dialog serves.
    /// </summary>
    public class BrowseForFolder
    {
        /// <summary>
        /// The chosen folder, or null when cancelled. Unless paths go unvalidated, a folder that does
        /// not exist yet starts the dialog at its nearest existing parent.
        /// </summary>
        public string SelectFolder(string description, string initialPath, Window owner, bool dontValidatePath)
        {
            string start = initialPath;
            while (!dontValidatePath && start.IsDefined() && !Directory.Exists(start))
            {
                start = Path.GetDirectoryName(start.TrimPathEnd());
            }

            var ownerWindow = new WinForms.NativeWindow();
            using (var dialog = new WinForms.FolderBrowserDialog { Description = description, SelectedPath = start ?? "" })
            {
                try
                {
                    if (owner != null)
                        ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                    return dialog.ShowDialog(ownerWindow) == WinForms.DialogResult.OK ? dialog.SelectedPath : null;
                }
                finally
                {
                    ownerWindow.ReleaseHandle();
                }
            }
        }
    }
}
