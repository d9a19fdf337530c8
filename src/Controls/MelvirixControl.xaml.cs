using System.Windows;
using System.Windows.Controls;
using ZenviTo.Models;

namespace ZenviTo.Controls
{
    public partial class MelvirixControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value defaults to null until a binding or caller
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty GetObjectProperty =
            DependencyProperty.Register(nameof(GetObject),
                typeof(CncMachineModel),
                typeof(MelvirixControl));

        public CncMachineModel GetObject
        {
            // The accessors go through the dependency property store so that XAML bindings and
            // styles see the same value.
            get => (CncMachineModel)GetValue(GetObjectProperty);
            set => SetValue(GetObjectProperty, value);
        }

        public MelvirixControl()
        {
            // Loads the control's XAML markup and must run before any named elements are used.
            InitializeComponent();
        }
    }
}
