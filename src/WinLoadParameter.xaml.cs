/*
 * Picks one of the saved setting names. Load hands it to the ViewModel's LoadNewParameter; when
 * that succeeds, the loaded settings are applied the way they are at start (the main window's
 * LoadParameter through OnLoadParameter, then SetParameter to the device, and the white balance for
 * the cameras that OpenDevice hands it to) and the window closes.
 * Delete removes the chosen name through DeleteNewParameter.
 */
using System.Collections.Generic;
using System.Windows;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for WinLoadParameter.xaml
    /// </summary>
    public partial class WinLoadParameter : Window
    {
        private List<string> names;

        private ViewModel Model
        {
            get { return DataContext as ViewModel; }
        }

        public WinLoadParameter(string[] names)
        {
            InitializeComponent();
            this.names = new List<string>(names);
            lstNames.ItemsSource = this.names;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            string name = lstNames.SelectedItem as string;
            if (name == null)
                return;
            if (Model.LoadNewParameter(name))
            {
                if (Model.OnLoadParameter != null)
                    Model.OnLoadParameter();
                Model.SetParameter();
                if (Model.videoInput.DeviceType.Equals("1a3c1007") || Model.videoInput.DeviceType.Equals("1a3c1025"))
                    Model.Balance = Model.balanceTemp;
                Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string name = lstNames.SelectedItem as string;
            if (name != null && Model.DeleteNewParameter(name))
            {
                names.Remove(name);
                lstNames.Items.Refresh();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
