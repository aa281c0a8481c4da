/*
 * Code-behind for a window of enhancement sliders bound to the ViewModel in DataContext. Ten
 * sliders call CommitEnhance and two call CommitUndistort when a drag releases mouse capture or a
 * key is let go, so commits follow each finished adjustment. Show saves Model.Enhance into a
 * field, OK saves it again just before Close, and closing assigns the field back to Model.Enhance.
 */
using System.Windows;

namespace DaltaTix
{
    public partial class WinEnhance : Window
    {
        /// <summary>
        /// The value assigned to Model.Enhance on close; it is set only by Show and btnOk_Click.
        /// </summary>
        private VideoControl.EnhanceParameter enhanceSrc;

        private ViewModel Model
        {
            // This is null when DataContext is not a ViewModel, and every handler here then
            // throws, so DataContext must be set before Show.
            get { return this.DataContext as ViewModel; }
        }

        public WinEnhance()
        {
            InitializeComponent();
            InitializeControl();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close path, so without OK the value Show saved is what the model gets.
            this.Model.Enhance = enhanceSrc;
        }

        private void InitializeControl()
        {
            // LostMouseCapture fires when a thumb drag ends and KeyUp after a key step, so each
            // adjustment commits once rather than on every intermediate value.
            sdHue.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdHue.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdDenoiseScale.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdDenoiseScale.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdDenoiseLevel.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdDenoiseLevel.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdSharpScale.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdSharpScale.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdSharpLevel.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdSharpLevel.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdVignetting.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdVignetting.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdGamma.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdGamma.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdGain.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdGain.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdContrast.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdContrast.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);
            sdSaturation.LostMouseCapture += new System.Windows.Input.MouseEventHandler(changed_LostMouseCapture);
            sdSaturation.KeyUp += new System.Windows.Input.KeyEventHandler(changed_KeyUp);

            // These two sliders commit through CommitUndistort instead.
            sdLambda.KeyUp += new System.Windows.Input.KeyEventHandler(undistort_KeyUp);
            sdLambda.LostMouseCapture += new System.Windows.Input.MouseEventHandler(undistort_LostMouseCapture);
            sdIncrease.KeyUp += new System.Windows.Input.KeyEventHandler(undistort_KeyUp);
            sdIncrease.LostMouseCapture += new System.Windows.Input.MouseEventHandler(undistort_LostMouseCapture);

            btnDefault.Click += new RoutedEventHandler(btnDefault_Click);
        }

        private void changed_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.Model.CommitEnhance();
        }

        private void changed_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Model.CommitEnhance();
        }

        private void undistort_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Model.CommitUndistort();
        }

        private void undistort_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.Model.CommitUndistort();
        }

        /// <summary>
        /// Hides Window.Show rather than overriding it: a call through a Window reference skips the
        /// save and leaves the field unset.
        /// </summary>
        new public void Show()
        {
            enhanceSrc = this.Model.Enhance;
            base.Show();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current settings so that closing assigns them instead of the ones saved by
            // Show.
            enhanceSrc = this.Model.Enhance;
            Close();
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the model; the saved field is untouched, so closing without OK still
            // assigns it back.
            this.Model.SetDefaultEnhance();
        }
    }
}
