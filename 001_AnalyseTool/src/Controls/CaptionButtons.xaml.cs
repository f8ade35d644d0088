/*
 * Caption buttons that act on whichever window hosts the control, found through Window.GetWindow
 * on each click.
 */
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Controls
{
    public partial class CaptionButtons : UserControl
    {
        public CaptionButtons()
        {
            InitializeComponent();
        }

        private void Minimize_OnClick(object sender, RoutedEventArgs e) => Window.GetWindow(this).WindowState = WindowState.Minimized;

        private void MaximizeRestore_OnClick(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // A maximized window goes back to Normal; a Normal or Minimized one becomes Maximized.
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Close_OnClick(object sender, RoutedEventArgs e) => Window.GetWindow(this).Close();
    }
}
