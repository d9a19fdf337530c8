// Stand-in for Telerik UI for WPF (not served here): the open-file dialog, over WPF's own.
using Microsoft.Win32;

namespace Telerik.Windows.Controls
{
    public class RadOpenFileDialog
    {
        private readonly OpenFileDialog _dialog = new OpenFileDialog();

        public bool? DialogResult { get; private set; }

        public string FileName => _dialog.FileName;

        public void ShowDialog()
        {
            DialogResult = _dialog.ShowDialog();
        }
    }
}
