// Stand-in for Telerik UI for WPF (not served here): the open-file dialog, over WPF's own.
using Microsoft.Win32;

namespace Telerik.Windows.Controls
{
    public class RadOpenFileDialog
    {
        public bool? DialogResult { get; private set; }

        public string FileName { get; private set; } = "";

        public void ShowDialog()
        {
            var dialog = new OpenFileDialog();
            DialogResult = dialog.ShowDialog();
            FileName = dialog.FileName;
        }
    }
}
