/*
 * Behind the printer window: the files to print, the printer chosen from the installed ones and
 * the number of copies. Print sends each file to the chosen printer as one page, scaled to fit the
 * page's margins and centred on it.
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
        private int copies = 1;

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

        public int Copies
        {
            get { return copies; }
            set { if (value < 1) return; copies = value; OnPropertyChanged("Copies"); }
        }

        public int FileCount
        {
            get { return printFiles == null ? 0 : printFiles.Length; }
        }

        /// <summary>
        /// Takes the files for the next print and reads the installed printers again; the chosen
        /// printer stays when it is still there, otherwise the default printer is chosen.
        /// </summary>
        public void SetPrintFile(string[] files)
        {
            printFiles = files;
            OnPropertyChanged("FileCount");
            Printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            if (!Printers.Contains(SelectedPrinter))
                SelectedPrinter = new PrinterSettings().PrinterName;
        }

        public void Print()
        {
            if (FileCount == 0)
                return;
            int index = 0;
            using (PrintDocument document = new PrintDocument())
            {
                document.DocumentName = Path.GetFileName(printFiles[0]);
                document.PrinterSettings.PrinterName = selectedPrinter;
                document.PrinterSettings.Copies = (short)copies;
                document.PrinterSettings.Collate = true;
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
