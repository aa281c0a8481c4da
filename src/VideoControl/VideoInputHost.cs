/*
 * Windows Forms user control with no content of its own that uses font-based autoscaling. Dispose
 * releases the designer components container, when one exists, before disposing the base control.
 */
using System.Windows.Forms;

namespace DaltaTix.VideoControl
{
    public class VideoInputHost : UserControl
    {
        private System.ComponentModel.IContainer components;

        public VideoInputHost()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VideoInputHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "VideoInputHost";
            this.ResumeLayout(false);
        }
    }
}
