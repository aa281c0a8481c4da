/*
 * Shows a tip window that fades in, starts fading out after sleepTimeMsec, and hides after the
 * same delay again. A BackgroundWorker provides the timing off the UI thread, and its progress and
 * completion events come back to the window. Closing is turned into hiding, so one instance can be
 * shown repeatedly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
namespace DaltaTix
{
    /// <summary>
    /// WinTip.xaml 的交互逻辑
    /// </summary>
    public partial class WinTip : Window
    {
        BackgroundWorker worker;
        /// <summary>
        /// Used twice: 2000 ms before the 2 s fade-out starts, and 2000 ms more before the window
        /// hides, for about 4 s in total.
        /// </summary>
        int sleepTimeMsec = 2000;
        public WinTip()
        {
            InitializeComponent();
            worker = new BackgroundWorker();
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
        }



        private void win_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// If a tip is already running, the text and fade-in restart but the timer does not, so the
        /// window still hides on the earlier schedule.
        /// </summary>
        public void ShowMessage(string content)
        {
            message.Text = content;
            Light();
            this.Show();
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
        }

        /// <summary>
        /// Both user and code closes only hide the window, so the instance and its worker remain
        /// reusable.
        /// </summary>
        private void win_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(sleepTimeMsec);
            // ReportProgress needs WorkerReportsProgress, which the constructor sets; the event
            // arrives on the UI thread, where the fade-out can start.
            worker.ReportProgress(0);
            Thread.Sleep(sleepTimeMsec);
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Dark();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }

        private void Light()
        {
            (this.Resources["light"] as System.Windows.Media.Animation.Storyboard).Begin();
        }

        private void Dark()
        {
            (this.Resources["dark"] as System.Windows.Media.Animation.Storyboard).Begin();
        }

    }
}
