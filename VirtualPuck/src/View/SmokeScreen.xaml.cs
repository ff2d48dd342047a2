using System.Windows;
using System.Windows.Controls;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for SmokeScreen.xaml
    /// </summary>
    public partial class SmokeScreen : Window
    {
        /// <summary>
        /// Full-screen canvas of guide lines. Everything is declared in XAML.
        /// </summary>
        public SmokeScreen()
        {
            InitializeComponent();
        }
    }
}
