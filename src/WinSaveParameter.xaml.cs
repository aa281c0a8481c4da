/*
 * Saves the current settings under a name: the box takes the name, and the list shows the names
 * already saved (picking one puts it in the box, so Save overwrites it). Save hands the name to
 * the ViewModel's SaveNewParameter and closes when that succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for WinSaveParameter.xaml
    /// </summary>
    public partial class WinSaveParameter : Window
    {
        private ViewModel Model
        {
            get { return DataContext as ViewModel; }
        }

        public WinSaveParameter(string[] names)
        {
            InitializeComponent();
            lstNames.ItemsSource = names;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(txtName);
        }

        private void lstNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstNames.SelectedItem != null)
                txtName.Text = lstNames.SelectedItem as string;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
                return;
            if (Model.SaveNewParameter(name))
                Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
