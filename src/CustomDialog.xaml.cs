/*
 * Modal, borderless message box: the constructor fills the text, shows or collapses the cancel
 * button and sets the page indicator, and ShowMessage runs it with ShowDialog. The OK button sets
 * DialogResult to true and then runs the stored callback, so the callback only ever runs after OK,
 * never after cancel. The four-square indicator below the text is driven entirely by PageIndex.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DaltaTix
{
    /// <summary>
    /// 自定义的对话框
    /// </summary>
    public partial class CustomDialog : Window
    {
        /// <summary>
        /// 弹出对话框
        /// </summary>
        /// <param name="content">显示的内容</param>
        public static void ShowMessage(string content, bool canCancel = false, Action action = null)
        {
            // The caller cannot see which button was pressed. Use the constructor and ShowDialog
            // directly when the result is needed.
            CustomDialog dlg = new CustomDialog(content, canCancel, action);
            dlg.ShowDialog();
        }

        /// <summary>
        /// Callback passed to the constructor. It may be null, and Button_Click checks for that.
        /// </summary>
        Action _OnEnter;
        /// <summary>
        /// 自定义的构造器
        /// </summary>
        /// <param name="content">显示的内容</param>
        public CustomDialog(string content, bool canCancel = false, Action action = null, int index = -1)
        {
            InitializeComponent();
            btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            TextMessage = content;
            // Setting the property, rather than the field, makes the setter update the indicator.
            // The default of -1 leaves it hidden.
            PageIndex = index;
            _OnEnter = action;
        }

        /// <summary>
        /// 容许以拖动的方式移动对话框
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works here because the window has no title bar and this handler only runs
            // on a left-button press.
            this.DragMove();
        }
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, but this handler
            // still finishes and runs the callback.
            this.DialogResult = true;
            if (_OnEnter != null)
            {
                _OnEnter();
            }
        }
        /// <summary>
        /// 取消，对话框返回false
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        /// <summary>
        /// 内容文字属性
        /// </summary>
        private string TextMessage
        {
            get { return textMain.Text; }
            set { textMain.Text = value; }
        }

        /// <summary>
        /// A negative value means no page indicator is shown.
        /// </summary>
        int _PageIndex = -1;
        /// <summary>
        /// 索引页显示
        /// </summary>
        public int PageIndex
        {
            get 
            { 
                return _PageIndex; 
            }
            set 
            { 
                _PageIndex = value;
                // Values 0 to 3 mark one square red. For example, 2 fills brdIndex2 and clears the
                // other three. Values above 3 show the strip with no square filled.
                if (_PageIndex >= 0)
                {
                    this.brdIndex.Visibility = System.Windows.Visibility.Visible;
                    this.brdIndex0.Background = _PageIndex == 0 ? Brushes.Red : Brushes.Transparent;
                    this.brdIndex1.Background = _PageIndex == 1 ? Brushes.Red : Brushes.Transparent;
                    this.brdIndex2.Background = _PageIndex == 2 ? Brushes.Red : Brushes.Transparent;
                    this.brdIndex3.Background = _PageIndex == 3 ? Brushes.Red : Brushes.Transparent;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the strip's space, so the dialog is the
                    // same size with or without the indicator.
                    this.brdIndex.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
    }
}
