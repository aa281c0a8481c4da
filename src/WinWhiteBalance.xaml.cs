/*
 * Edits the white balance with three sliders bound through a ViewModel DataContext, which must be
 * set before any slider is used. Each time a slider releases the mouse, the balance is committed.
 * OK stores the model's balance and closes, and Close just closes, leaving values already
 * committed in place.
 */
using DaltaTix.VideoControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaTix
{
    /// <summary>
    /// WinWhiteBalance.xaml 的交互逻辑
    /// </summary>
    public partial class WinWhiteBalance : Window
    {
        private WhiteBalance whitebalanceSrc;
        private ViewModel Model
        {
            get
            {
                return DataContext as ViewModel;
            }
        }

        public WinWhiteBalance()
        {
            InitializeComponent();
            InitializeControl();
        }

        private void InitializeControl()
        {
            // LostMouseCapture fires when a thumb drag or click ends, so a commit happens once per
            // interaction and not for every intermediate value.
            sdRed.LostMouseCapture += new MouseEventHandler(changed_LostMouseCapture);
            sdGreen.LostMouseCapture += new MouseEventHandler(changed_LostMouseCapture);
            sdBlue.LostMouseCapture += new MouseEventHandler(changed_LostMouseCapture);
        }

        void changed_LostMouseCapture(object sender, MouseEventArgs e)
        {
            Model.CommitBalance();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Balances committed during slider drags stay applied whether the window is closed
            // with OK or Close.
            whitebalanceSrc = Model.Balance;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
