/*
 * A window whose DataContext is a MainView, set before InitializeComponent and disposed when the
 * window closes.
 */
using System.Windows;
using ZenviTo.ViewModels;

namespace ZenviTo
{
    public partial class MainWindow : Window
    {
        public MainView MV { get; } = new MainView();

        public MainWindow()
        {
            DataContext = MV;
            InitializeComponent();
            Closed += (s, e) => MV.Dispose();
        }
    }
}
