/*
 * Modal, borderless text-input dialog. Its OK path runs an optional validator first: a non-empty
 * message is shown in red and the dialog stays open. Otherwise it passes the text to an optional
 * action and closes with DialogResult true. Enter triggers the same OK path, and on load the box
 * is focused with its initial content selected. Cancel just closes the dialog, so the action never
 * runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaTix
{
    /// <summary>
    /// 文字输入对话框
    /// </summary>
    public partial class TextInputDialog : Window
    {
        /// <summary>
        /// 弹出对话框
        /// </summary>
        /// <param name="message">文件输入框前端的提示文字</param>
        /// <param name="action">对话框点击确定后执行的动作，delegate(string text) {}</param>
        /// <param name="verify">验证输入是否有效的动作，delegate(string text) { return null; }，部通过返回提示信息</param>
        /// <param name="content">文文输入框的初始值</param>
        public static void ShowDialog(string message, Action<string> action, Func<string, string> verify, string content, bool canCancel = true)
        {
            // Nothing is returned. Results reach the caller only through the action delegate.
            TextInputDialog dlg = new TextInputDialog(message, action, verify, content, canCancel);
            dlg.ShowDialog();
        }
        Action<string> _OnDialogOk;
        /// <summary>
        /// Returns null or an empty string when the text is acceptable, and any other string is
        /// shown as the error.
        /// </summary>
        Func<string, string> _VerifyText;

        /// <summary>
        /// 自定义的构造器
        /// </summary>
        /// <param name="message">对话框的提示文字</param>
        /// <param name="action">对话框执行的动作</param>
        /// <param name="content">文文输入框的初始值</param>
        public TextInputDialog(string message, Action<string> action, Func<string, string> verify, string content, bool canCancel = true)
        {
            InitializeComponent();
            _OnDialogOk = action;
            _VerifyText = verify;
            this.txtTitle.Text = message;
            btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            this.txtName.Text = content;
        }

        /// <summary>
        /// 容许以拖动的方式移动对话框
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 接收键盘的快捷键
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter runs the OK logic with null event arguments, which Button_Click never
                    // reads. Handling the key keeps the TextBox from also processing it.
                    this.Button_Click(sender, null);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// 窗口载入完成更新文字输入状态
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.txtName);
            // Selecting all lets the first keystroke replace the initial content.
            this.txtName.SelectAll();
        }
            /// <summary>
            /// 取消按钮的事件处理，调用了对话框的Close方法
            /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }

        /// <summary>
        /// 确定按钮的事件处理，会执行构造器传入的delegate Action
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //验证输入是否有效的动作
            if (_VerifyText != null)
            {
                //验证出错时提示信息
                string msg = _VerifyText(this.txtName.Text);
                // On a failed check the earlier message is replaced, and the dialog stays open for
                // another try.
                if (!string.IsNullOrEmpty(msg))
                {
                    this.txtMsg.Text = msg;
                    return;
                }
            }
            //把【确定】按钮传入的动作放到这里去
            if (_OnDialogOk != null)
            {
                _OnDialogOk(this.txtName.Text);
            }

            // The action runs before this line, so it sees the text while the window is still
            // open. Setting DialogResult then closes the dialog.
            this.DialogResult = true;
        }
    }
}
