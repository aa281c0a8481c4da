/*
 * Image preview with result panes. On Loaded it hands five callbacks (save, barcode, QR code, OCR,
 * clear) and a fit-scale function to the ViewModel's ModelViewer, which then drives this view
 * through them. The left side shows the image in a ScrollViewer: the wheel changes the shared
 * ZoomValue and dragging with the mouse captured pans it. The right side shows results in three
 * flow documents. The OCR document is the one SaveDocument writes out, as text, RTF or PDF.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;

namespace DaltaTix
{
    /// <summary>
    /// 图像预览控件
    /// </summary>
    public partial class PhotoViewer : UserControl
    {
        public PhotoViewer()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Callbacks are only registered when a ViewModel is already the DataContext at load.
            // Otherwise the ModelViewer never gets them.
            if (Model != null)
            {
                Model.OnSaveDocument = SaveDocument;
                model.OnSetBarcode = OnSetBarcode;
                model.OnSetQRCode = OnSetQRCode;
                model.OnSetOcr = OnSetOcr;
                model.OnClearResult = OnClearResult;
                model.FitZoom = FitZoom;
            }
        }
        private ViewModel Model { get { return this.DataContext as ViewModel; } }
        private ModelViewer model { get { return Model.MViewer; } }
        /// <summary>
        /// 设置条形码识别结果
        /// </summary>
        /// <param name="results"></param>
        void OnSetBarcode(string[] results)
        {
            docBarcode.Blocks.Clear();
            // Each call replaces the earlier list. Results are numbered from 1, so a single result
            // "ABC" shows as "1. ABC".
            for (int n = 0; n < results.Length; n++)
            {
                Paragraph paraGraph = new Paragraph();
                paraGraph.Inlines.Add(string.Format("{0}. {1}", n + 1, results[n]));
                docBarcode.Blocks.Add(paraGraph);
            }
        }
        /// <summary>
        /// 设置二维码识别结果
        /// </summary>
        /// <param name="results"></param>
        void OnSetQRCode(string[] results)
        {
            docQRcode.Blocks.Clear();
            for (int n = 0; n < results.Length; n++)
            {
                string r = results[n];
                Paragraph paraGraph = new Paragraph();
                bool isUrl = false;
                if (r.Length > 4)
                {
                    string http = r.Substring(0, 4);
                    isUrl = http.Equals("http", StringComparison.InvariantCultureIgnoreCase);
                }
                if (isUrl)
                {
                    Hyperlink link = new Hyperlink();
                    // The full text is kept in Tag so the click handler can read it without
                    // walking the inlines.
                    link.Tag = r;
                    link.Inlines.Add(r);
                    link.Click += link_Click;
                    paraGraph.Inlines.Add(string.Format("{0}. ", n + 1));
                    paraGraph.Inlines.Add(link);
                }
                else
                {
                    paraGraph.Inlines.Add(string.Format("{0}. {1}", n + 1, r));
                }
                docQRcode.Blocks.Add(paraGraph);
            }
        }
        /// <summary>
        /// 设置OCR识别结果
        /// </summary>
        /// <param name="result"></param>
        void OnSetOcr(string result)
        {
            docOcr.Blocks.Clear();
            Paragraph paraGraph = new Paragraph();
            // The whole OCR text goes into one paragraph. Saving later reads it back from this
            // document, including any edits made in the RichTextBox.
            paraGraph.Inlines.Add(result);
            docOcr.Blocks.Add(paraGraph);
        }
        /// <summary>
        /// 清除所有结果
        /// </summary>
        /// <param name="arg"></param>
        void OnClearResult(object arg)
        {
            docBarcode.Blocks.Clear();
            docQRcode.Blocks.Clear();
            docOcr.Blocks.Clear();
        }
        /// <summary>
        /// 设置适当的图像显示比例
        /// </summary>
        double FitZoom()
        {
            // Ratio of the available grid size to the image size on each axis. An axis with zero
            // image size gives 0.
            double s1 = imageMain.Height != 0 ? gridMain.ActualHeight / imageMain.Height : 0;
            double s2 = imageMain.Width != 0 ? gridMain.ActualWidth / imageMain.Width : 0;
            // The smaller ratio makes the image fit both ways. For example, an 800×600 grid and a
            // 1600×900 image give s1≈0.667 and s2=0.5, so 0.5 is returned.
            return s2 < s1 ? s2 : s1;
        }
        /// <summary>
        /// QRCode点击超链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink link = sender as Hyperlink;
                string uri = link.Tag as string;
                Uri parsed;
                // The link is checked again here: only absolute http or https URIs are handed to
                // the shell, and any exception is ignored.
                if (Uri.TryCreate(uri, UriKind.Absolute, out parsed)
                    && (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(parsed.AbsoluteUri);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 保存类型转换
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="ext"></param>
        void SaveDocument(string filename, string ext)
        {
            switch (ext)
            {
                case ".pdf":
                    {
                        TextRange range = new TextRange(docOcr.ContentStart, docOcr.ContentEnd);
                        // The PDF gets the plain OCR text, a fixed 21 by 29.7 size, the
                        // ModelViewer's OcrRectCm and the OCR font family name.
                        NewDoc.ExportPDF(filename, range.Text, new Size ( 21, 29.7), model.OcrRectCm, docOcr.FontFamily.ToString());
                    }
                    break;
                default:
                    {
                        // File.Create overwrites any existing file with the same name.
                        using (FileStream fs = File.Create(filename))
                        {
                            TextRange textRange = new TextRange(docOcr.ContentStart, docOcr.ContentEnd);
                            // Only ".txt" writes plain text. Every other extension other than
                            // ".pdf" is written as RTF.
                            string format = ext == ".txt" ? DataFormats.Text : DataFormats.Rtf;
                            textRange.Save(fs, format);
                        }
                    }
                    break;
            }
        }

        #region 图像显示控制

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer srv = sender as ScrollViewer;
            // Moves each offset by half the change in extent, so zooming keeps the view centred.
            // For example, a width growth of 200 moves the horizontal offset by 100.
            srv.ScrollToHorizontalOffset(srv.HorizontalOffset + e.ExtentWidthChange / 2);
            srv.ScrollToVerticalOffset(srv.VerticalOffset + e.ExtentHeightChange / 2);
        }

        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One standard wheel notch (Delta 120) changes the zoom by 0.12. The result is clamped
            // to the range 0.1 to 6.
            double newZoomValue = model.ZoomValue + 0.001 * e.Delta;

            if (newZoomValue > 6) newZoomValue = 6;
            if (newZoomValue < 0.1) newZoomValue = 0.1;


            model.ZoomValue = newZoomValue;
            // Marking the event handled stops the ScrollViewer from also scrolling on the wheel.
            e.Handled = true;
        }

        /// <summary>
        /// 开始移动
        /// </summary>
        private void imageMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image Stage = sender as Image;
            // Capturing the mouse keeps move and up events coming to the image even when the
            // pointer leaves it during a drag.
            Stage.CaptureMouse();
            this.Cursor = Cursors.ScrollAll;
            // The drag start point is stored in image coordinates. Moves are measured against it.
            imgPoint = Mouse.GetPosition(Stage);
            e.Handled = true;
        }
        Point imgPoint = new Point();

        /// <summary>
        /// 鼠标移动
        /// </summary>
        private void imageMain_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender as Image).IsMouseCaptured)
            {
                Image Stage = sender as Image;

                Point point = Mouse.GetPosition(Stage);
                // The distance from the start point, scaled by ZoomValue, is subtracted from the
                // offsets, so the image follows the pointer.
                point.Offset(-imgPoint.X, -imgPoint.Y);

                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - (point.X * model.ZoomValue));
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (point.Y * model.ZoomValue));
            }
        }

        /// <summary>
        /// 完成移动
        /// </summary>
        private void imageMain_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a drag that started on the image releases capture and resets the cursor.
            if ((sender as Image).IsMouseCaptured)
            {
                (sender as Image).ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
                e.Handled = true;
            }
        }
        #endregion
    }
}
