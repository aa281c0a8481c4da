/*
 * FTP upload of the selected photos. Host, IP and account are the ViewModel's IsFtpHost, IsFtpIp
 * and IsAccount (saved with the settings); the password is asked each time and never stored.
 * Upload goes to the host when one is given (the bare "ftp://" that the settings save for an empty
 * host counts as none), otherwise to ftp://IP, and closes the window when every file went up.
 */
using System.Windows;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for WinFTPSet.xaml
    /// </summary>
    public partial class WinFTPSet : Window
    {
        private ViewModel Model
        {
            get { return DataContext as ViewModel; }
        }

        public WinFTPSet()
        {
            InitializeComponent();
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            string host = string.IsNullOrEmpty(Model.IsFtpHost) || Model.IsFtpHost == "ftp://" ? "ftp://" + Model.IsFtpIp : Model.IsFtpHost;
            if (Model.UploadFTP(host, Model.IsAccount, txtPassword.Password))
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
