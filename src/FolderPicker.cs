/*
 * Shows the WinForms folder browser modally over a WPF window and, on OK, stores the chosen path
 * in FolderName.
 */
using System.Windows;
using System.Windows.Interop;

namespace FileSplitJoin;

// Existing folders only: never create, rename, or delete during selection.
sealed class FolderPicker
{
    public string Title { get; set; } = "Choose an existing folder";
    public string FolderName { get; private set; } = "";
    public bool? ShowDialog(Window owner)
    {
        using var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title, ShowNewFolderButton = false };
        // Any result other than OK returns false and leaves FolderName unchanged. Owner wraps the
        // WPF window's HWND so WinForms can parent the dialog.
        if (dialog.ShowDialog(new Owner(owner)) != System.Windows.Forms.DialogResult.OK) return false;
        FolderName = dialog.SelectedPath;
        return true;
    }
    sealed class Owner : System.Windows.Forms.IWin32Window
    {
        public nint Handle { get; }
        public Owner(Window owner) => Handle = new WindowInteropHelper(owner).Handle;
    }
}
