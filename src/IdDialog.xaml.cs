/*
 * A window that shows one person's identity fields and photo and reports whether an upload
 * succeeded. StartLoading runs the sbBeginLoading storyboard, disables the window and makes
 * Window_Closing cancel any close. StopLoading undoes all three, so the two calls must be paired
 * or the window cannot be closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DaltaTix
{
	/// <summary>
	/// IdDialog.xaml 的交互逻辑
	/// </summary>
	public partial class IdDialog : Window
	{
		/// <summary>
		/// Read by Window_Closing; only StartLoading and StopLoading change it.
		/// </summary>
		private bool _canClose = true;

		public IdDialog()
		{
			InitializeComponent();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = !_canClose; 
		} 

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Pressing the left button anywhere on the window starts a move of the window.
			DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#region 函数
		/// <summary>
		/// Copies the values into the text boxes as they are given. The bitmap becomes the photo
		/// brush's image source.
		/// </summary>
		public void SetData(string name, string id, string birth, string nation, string sex, string address, 
			BitmapSource bmp)
		{
			txtAddress.Text = address;
			txtName.Text = name;
			txtId.Text = id;
			txtBirth.Text = birth;
            txtNation.Text = nation;
			txtSex.Text = sex;
			photo.ImageSource = bmp;
		}

		public void StartLoading()
		{
			(Resources["sbBeginLoading"] as System.Windows.Media.Animation.Storyboard).Begin();
			this.IsEnabled = false;
			_canClose = false;
		}

		public void StopLoading()
		{
			(Resources["sbBeginLoading"] as System.Windows.Media.Animation.Storyboard).Stop();
			this.IsEnabled = true;
			_canClose = true;
		}

		/// <summary>
		/// 1 shows the success text. 0 shows the failure text and the error code. Any other value
		/// hides all three, while err is still written.
		/// </summary>
		public void SetUploadResult(int value,string err="")
		{
			txtSuccess.Visibility = value == 1 ? Visibility.Visible : Visibility.Collapsed;
            txtFail.Visibility = value == 0 ? Visibility.Visible : Visibility.Collapsed;
			txtErrorCode.Visibility = value==0 ? Visibility.Visible : Visibility.Collapsed;
			txtErrorCode.Text = err;
		}
		#endregion
	}
}
