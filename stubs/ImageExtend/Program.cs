// Stand-in for the outside image-processing program ImageExtend.exe, which the program runs from
// ImageExtend\ beside its exe on a grabbed image as "/f=FILE". It opens a window showing that image.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ImageExtend
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // The program passes the path unquoted, so a path with spaces arrives in several parts.
            string line = string.Join(" ", args);
            int at = line.IndexOf("/f=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                MessageBox.Show("usage: ImageExtend /f=FILE", "ImageExtend");
                return 1;
            }
            string file = line.Substring(at + 3);
            Application.EnableVisualStyles();
            using (Image image = Image.FromFile(file))
            using (Form form = new Form { Text = Path.GetFileName(file), ClientSize = new Size(800, 600) })
            {
                form.Controls.Add(new PictureBox { Dock = DockStyle.Fill, Image = image, SizeMode = PictureBoxSizeMode.Zoom });
                Application.Run(form);
            }
            return 0;
        }
    }
}
