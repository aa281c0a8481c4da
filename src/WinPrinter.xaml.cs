/*
 * Printer window, shown with ShowDialog over a ModelPrint DataContext: pick the printer. Print
 * prints and closes; a failure is shown and the window stays open.
 */
using System;
using System.Windows;

namespace DaltaTix
{
    /// <summary>
    /// Interaction logic for WinPrinter.xaml
    /// </summary>
    public partial class WinPrinter : Window
    {
        private ModelPrint Model
        {
            get { return DataContext as ModelPrint; }
        }

        public WinPrinter()
        {
            InitializeComponent();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Model.Print();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
