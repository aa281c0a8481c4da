/*
 * Settings window for auto rotate, auto grab and recording, one tab each; the ViewModel's
 * SelectedAdvancedPage picks the tab. MainWindow keeps one instance and shows it again and again,
 * so closing only hides it. On hiding, the auto-rotate amounts are handed to the device.
 */
using System.ComponentModel;
using System.Windows;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for WinAdvanced.xaml
    /// </summary>
    public partial class WinAdvanced : Window
    {
        private ViewModel Model
        {
            get { return DataContext as ViewModel; }
        }

        public WinAdvanced()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Model.CommitARPara();
            Hide();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
