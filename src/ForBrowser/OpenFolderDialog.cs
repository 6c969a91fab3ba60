/*
 * Wraps a FolderBrowserDialog and copies the chosen path into Folder only on OK, so after a cancel
 * Folder keeps its previous value, which is null at first.
 */
using System;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// Folder picker; Folder holds the chosen path after OK.
    /// </summary>
    public class OpenFolderDialog : IDisposable
    {
        private readonly FolderBrowserDialog dlg = new FolderBrowserDialog();

        public string Folder { get; private set; }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            DialogResult res = dlg.ShowDialog(owner);
            if (res == DialogResult.OK) Folder = dlg.SelectedPath;
            return res;
        }

        public void Dispose()
        {
            dlg.Dispose();
        }
    }
}
