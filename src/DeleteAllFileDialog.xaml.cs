/*
 * Shows a confirmation dialog with an optional Cancel button and an optional action that runs on
 * OK. It can also show a row of four boxes with one box highlighted in red to mark a page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for DeleteAllFileDialog.xaml
    /// </summary>
    public partial class DeleteAllFileDialog : Window
    {
        /// <summary>
        /// Opens a CustomDialog, not this class, modally with the same text, cancel option and
        /// action.
        /// </summary>
        public static void ShowMessage(string content, bool canCancel = true, Action action=null)
        {
            var dialog = new CustomDialog(content, canCancel, action);
            dialog.ShowDialog();
        }

        Action _OnEnter;
        /// <summary>
        /// The default index of -1 keeps the four-box indicator hidden.
        /// </summary>
        public DeleteAllFileDialog(string content, bool canCancel = true, Action action = null, int index = -1)
        {
            InitializeComponent();
            btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            TextMessage = content;
            PageIndex = index;
            _OnEnter = action;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Setting DialogResult requires the window to have been opened with ShowDialog and ends
        /// the dialog. The action still runs afterwards in this same handler.
        /// </summary>
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            if (_OnEnter != null)
            {
                _OnEnter();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private string TextMessage
        {
            get { return textMain.Text; }
            set { textMain.Text = value; }
        }
        private int _PageIndex = -1;
        /// <summary>
        /// An index from 0 to 3 highlights that box, so 2 turns the third box red. A value of 4 or
        /// more shows the row with no box highlighted, and a negative value hides the row.
        /// </summary>
        public int PageIndex
        {
            get { return _PageIndex; }
            set
            {
                _PageIndex = value;
                if (_PageIndex >= 0)
                {
                    brdIndex.Visibility = Visibility.Visible;
                    brdIndex0.Background = (_PageIndex == 0) ? Brushes.Red : Brushes.Transparent;
                    brdIndex1.Background = (_PageIndex == 1) ? Brushes.Red : Brushes.Transparent;
                    brdIndex2.Background = (_PageIndex == 2) ? Brushes.Red : Brushes.Transparent;
                    brdIndex3.Background = (_PageIndex == 3) ? Brushes.Red : Brushes.Transparent;
                }
                else
                {
                    brdIndex.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
