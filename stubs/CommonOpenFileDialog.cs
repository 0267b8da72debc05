// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (the Windows API Code Pack), which no package
// registry serves: just what PreferencesWindowViewModel.ShowBrowseBasepathDialog uses. The folder
// picking is handed to WinForms' FolderBrowserDialog, held until Dispose as the real dialog holds
// its native one.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool EnsureReadOnly { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string FileName { get; private set; }

        private readonly FolderBrowserDialog _dialog = new FolderBrowserDialog();

        /// <summary>
        /// Always picks folders; the real dialog picks files unless IsFolderPicker is set.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            if (_dialog.ShowDialog() != DialogResult.OK)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = _dialog.SelectedPath;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
            _dialog.Dispose();
        }
    }
}
