/*
 * Shows a modal dialog that starts a BackgroundWorker and follows it to the end. If the worker
 * reports progress, the bar and percentage text track it; otherwise both are hidden. Closing is
 * refused until the worker completes, then a string result replaces the message and OK is enabled.
 * The worker is started from the constructor, before ShowDialog blocks.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private ViewModel Model
        {
            get
            {
                return DataContext as ViewModel;
            }
        }

        /// <summary>
        /// Blocks until the user presses OK after the worker finishes. The worker must not already
        /// be running, because RunWorkerAsync would throw.
        /// </summary>
        public static void RunProgress(System.ComponentModel.BackgroundWorker worker, string message = null)
        {
            var dialog = new ProgressDialog(worker, message);
            dialog.ShowDialog();
        }

        bool _canClose;
        /// <summary>
        /// Setting this also enables OK, so the button and the close permission always change
        /// together.
        /// </summary>
        bool canClose
        {
            get { return _canClose; }
            set { _canClose = value; btnOk.IsEnabled = value; }
        }
        bool _canReport = true;
        bool canReport
        {
            get { return _canReport; }
            set
            {
                _canReport = value;
                progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                txtProgress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        double progressValue
        {
            get { return progress.Value; }
            set
            {
                progress.Value = value;
            }
        }

        string DisplayMessage
        {
            get { return txtMessage.Text; }
            set
            {
                txtMessage.Text = value;
            }
        }

        private ProgressDialog(BackgroundWorker worker, string message = null)
        {
            InitializeComponent();
            DisplayMessage = message;
            RunProgressBatch(worker);
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// Every close attempt, including the title-bar close, is cancelled until the worker has
        /// completed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !_canClose;
        }

        /// <summary>
        /// The handlers are attached before RunWorkerAsync so no event is missed. The worker is
        /// started on the UI thread, so its progress and completion events come back on that thread
        /// and may touch the controls.
        /// </summary>
        void RunProgressBatch(BackgroundWorker worker)
        {
            canReport = worker.WorkerReportsProgress;
            if (canReport)
            {
                worker.ProgressChanged += ((object sender, ProgressChangedEventArgs arg) =>
                {
                    progressValue = arg.ProgressPercentage;
                });
            }
            worker.RunWorkerCompleted += ((object sender, RunWorkerCompletedEventArgs arg) =>
            {
                // An error shows its message; a cancelled run, or a result that is not a string or
                // is an empty string, leaves the original message shown.
                var result = arg.Error != null ? arg.Error.Message : arg.Cancelled ? null : arg.Result as string;
                if (!string.IsNullOrEmpty(result))
                {
                    DisplayMessage = result;
                }
                canClose = true;
            });
            worker.RunWorkerAsync();
        }
    }
}
