/*
 * Watermark settings window that edits the watermark fields of the ViewModel set as its
 * DataContext. Every change is pushed to the device through Model.SetDeviceWatermark. OK applies
 * and closes, Apply only applies, Clear empties the content, and the time button inserts a date
 * and time template. Colour is chosen through the video input's own colour dialog, with the colour
 * packed into one integer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DaltaTix
{
    /// <summary>
    /// 水印设置对话框
    /// </summary>
    public partial class WinWatermark : Window
    {
        System.Windows.Forms.FontDialog fontDialog;
        public WinWatermark()
        {
            InitializeComponent();
            // The Windows Forms font dialog supplies the default font name when the window loads,
            // and the font button shows it.
            fontDialog = new System.Windows.Forms.FontDialog();
            fontDialog.ShowColor = true;
        }
        ViewModel Model { get { return this.DataContext as ViewModel; } }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must already be a ViewModel before Loaded, or Model is null and this
            // throws.
            if (string.IsNullOrEmpty(Model.WMarkFont))
            {
                Model.WMarkFont = fontDialog.Font.Name;
            }
        }
        private void btnSetFont_Click(object sender, RoutedEventArgs e)
        {
            fontDialog.Color = System.Drawing.Color.FromArgb(Model.WMarkColor.R, Model.WMarkColor.G, Model.WMarkColor.B);
            if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var C = fontDialog.Color;
                Model.WMarkColor = System.Windows.Media.Color.FromRgb(C.R, C.G, C.B);
                Model.WMarkFont = fontDialog.Font.Name;
            }
        }
        private void btnSetColor_Click(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            int iB, iG, iR, iT;
            iB = Model.WMarkColor.B & 0xff;
            iG = Model.WMarkColor.G & 0xff;
            iR = Model.WMarkColor.R & 0xff;
            // Packs the colour with blue in bits 16–23, green in 8–15 and red in 0–7. For example,
            // R=255, G=128, B=0 gives 0x0080FF.
            iT = iB << 16 | iG << 8 | iR;
            iT = Model.videoInput.ShowColorDialog(hwnd, iT, false);
            // Unpacks the returned value with the same layout. Each channel is masked to 0–255
            // before the byte cast.
            iB = (iT >> 16) & 0xff;
            iG = (iT >> 8) & 0xff;
            iR = iT & 0xff;
            Model.WMarkColor = System.Windows.Media.Color.FromRgb((byte)iR, (byte)iG, (byte)iB);
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Model.SetDeviceWatermark();
            Close();
        }
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Model.SetDeviceWatermark();
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // An empty content string is still sent to the device, which is how the current
            // watermark is removed.
            Model.WMarkContent = string.Empty;
            Model.SetDeviceWatermark();
        }
        private void btnTimeMark_Click(object sender, RoutedEventArgs e)
        {
            // The content is a fixed string of ?YEAR?, ?MONTH?, ?DAY?, ?HOUR?, ?MINUTE? and
            // ?SECOND? tokens. It is passed to SetDeviceWatermark unchanged.
            Model.WMarkContent = "?YEAR?/?MONTH?/?DAY? ?HOUR?:?MINUTE?:?SECOND?";
            Model.SetDeviceWatermark();
        }
    }
}
