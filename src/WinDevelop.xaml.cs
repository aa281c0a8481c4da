/*
 * Window that moves when dragged with the left mouse button anywhere on it, because DragMove is
 * called from the left-button-down handler, and that closes from its button. Model returns the
 * DataContext as a ViewModel, or null otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for WinDevelop.xaml
    /// </summary>
    public partial class WinDevelop : Window
    {
        private ViewModel Model
        {
            get { return DataContext as ViewModel; }
        }

        public WinDevelop()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
