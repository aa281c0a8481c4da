/*
 * Behind the printer window: the files to print and the printer chosen from the installed ones.
 * Print sends each file to the chosen printer as one page, scaled to fit the page's margins and
 * centred on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace DaltaTix
{
    public class ModelPrint : ViewModelBase
    {
        private string[] printFiles;
        private List<string> printers;
        private string selectedPrinter;

        public List<string> Printers
        {
            get { return printers; }
            set { printers = value; OnPropertyChanged("Printers"); }
        }

        public string SelectedPrinter
        {
            get { return selectedPrinter; }
            set { selectedPrinter = value; OnPropertyChanged("SelectedPrinter"); }
        }

        /// <summary>
        /// Takes the files for the next print and reads the installed printers again; the chosen
        /// printer stays when it is still there, otherwise the default printer is chosen.
        /// </summary>
        public void SetPrintFile(string[] files)
        {
            printFiles = files;
            Printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            if (!Printers.Contains(SelectedPrinter))
                SelectedPrinter = new PrinterSettings().PrinterName;
        }

        public void Print()
        {
            int index = 0;
            using (PrintDocument document = new PrintDocument())
            {
                document.DocumentName = Path.GetFileName(printFiles[0]);
                document.PrinterSettings.PrinterName = selectedPrinter;
                document.PrintPage += (sender, e) =>
                {
                    using (Image image = Image.FromFile(printFiles[index]))
                    {
                        Rectangle area = e.MarginBounds;
                        float scale = Math.Min((float)area.Width / image.Width, (float)area.Height / image.Height);
                        float width = image.Width * scale;
                        float height = image.Height * scale;
                        e.Graphics.DrawImage(image, area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
                    }
                    index++;
                    e.HasMorePages = index < printFiles.Length;
                };
                document.Print();
            }
        }
    }
}
